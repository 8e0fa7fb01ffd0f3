/*
 * Periodically weakens a few random living zombies. After an initial 5-second wait, each interval
 * first removes the defense reduction applied last time. It then applies a new one, lasting one
 * interval, to up to affectAmount shuffled zombies that can take effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PassiveSkill_ReduceZombieDefense : PassiveSkill
{
    public int interval = 10;
    public int baseAmount = 1;
    public int amountIncrement = 1;
    public int baseDefenseReduction = 6;
    public int defenseReductionIncrement = 1;

    /// <summary>
    /// Level 3 with the defaults gives 1 + 2 × 1 = 3 zombies.
    /// </summary>
    int affectAmount
    {
        get
        {
            return baseAmount + (level - 1) * amountIncrement;
        }
    }

    int defenseReduction
    {
        get
        {
            // Level 3 with the defaults gives 6 + 2 = 8.
            return baseDefenseReduction + (level - 1) * defenseReductionIncrement;
        }
    }

    List<IEffectable> affectedTargetList;
    List<GameObject> randomZombieList;

    BattleEffect.BasicParam effectParam;

    void Awake()
    {
        affectedTargetList = new List<IEffectable>(5);
        randomZombieList = new List<GameObject>(30);
    }

    void OnEnable()
    {
        StartCoroutine(MainCoroutine());
    }

    System.Collections.IEnumerator MainCoroutine()
    {
        // Built once from interval when the loop starts, so a later change to interval alters the
        // effect duration but not the wait.
        WaitForSeconds waitForNextTick = new WaitForSeconds(interval);

        affectedTargetList.Clear();

        yield return new WaitForSeconds(5);
        while (this.enabled)
        {
            //fill in data
            effectParam.duration = interval;
            // Refreshed each tick, so a level change takes hold in the next round.
            effectParam.initDegree = defenseReduction;

            //remove effects
            for (int i = 0; i < affectedTargetList.Count; i++)
            {
                IEffectable e = affectedTargetList[i];
                if (e != null)
                {
                    BattleEffect affectedEffect = e.GetEffect(BattleEffectName.reduceDefense);
                    if (affectedEffect != null)
                    {
                        // Ends the reduce-defense effect found on each previous target before new
                        // ones are applied.
                        affectedEffect.Die();
                    }
                }
            }
            affectedTargetList.Clear();

            LevelLogic levelLogic = SingleInstance<BattleController>.Instance.CurrentStage;

            CustomMethods.CopyAndShuffle(randomZombieList, levelLogic.alivedZombies);

            // Stops after affectAmount targets or when the shuffled list runs out; zombies without
            // IEffectable are skipped and not counted.
            for (int i = 0; i < randomZombieList.Count && affectedTargetList.Count < affectAmount; i++)
            {
                GameObject zombie = randomZombieList[i];
                IEffectable effectableObject = zombie.GetComponent<IEffectable>();
                if (effectableObject != null)
                {
                    affectedTargetList.Add(effectableObject);
                    BattleEffect newEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.reduceDefense, effectParam, owner);
                    effectableObject.Add(newEffect);
                }
            }

            yield return waitForNextTick;            
        }


    }
}
