/*
 * Runs a skill that makes every activated zombie dance, and lowers zombie defense from level 3 up.
 * While the skill is active, newly activated zombies and moles that come out from underground get
 * the same effect through static events. Casting again while active adds Duration to the
 * countdown. CastSkillOver unsubscribes from those events, removes every dance effect under the
 * current stage and ends the owner's dance animation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_Dance : UltimateSkill
{
    private BattleEffect.BasicParam battleEffectParam;
    [Header("Dance")]
    public int durationIncrement = 2;

    [Header("Lvl 3-5 Reduce Defense")]
    public int baseReduceDefense = 2;

    public int reduceDefenseIncrement = 2;

    /// <summary>
    /// Zero below level 3; with the defaults, level 3 gives 2 and level 5 gives 2 + 2 × 2 = 6.
    /// </summary>
    private int reduceDefenseAmount
    {
        get
        {
            if (level < 3)
                return 0;
            return baseReduceDefense + (level - 3) * reduceDefenseIncrement;
        }
    }

    [Header("Lvl 5 Suck Zombie")]
    public bool canSuckZombie = false;

    public float suckForce = 1000000;
    public float suckInterval = 0.5f;

    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            base.Level = value;
            // The bonus is added to the current duration each time Level is set, e.g. level 3 with
            // increment 2 adds 4 seconds.
            duration += (level - 1) * durationIncrement;
            if (level >= maxLevel)
                canSuckZombie = true;
        }
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (isActive == false)
        {
            base.CastSkillBegan(target, position);

            // The defense reduction is set once per cast. AddDanceEffect copies this shared param
            // into every effect it requests.
            battleEffectParam.duration = duration;
            battleEffectParam.initDegree = reduceDefenseAmount;
            
            if (owner != null)
                ExecuteEvents.Execute<CharacterAnim>(
                    owner.MyGameObject, null, (x, y) => { x.OnAnimDance(DanceType.fancy); }
                );

            var aliveZombies = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
            for (var i = 0; i < aliveZombies.Count; i++)
            {
                GameObject zombieObject = aliveZombies[i];
                if (zombieObject != null && zombieObject.activeSelf)
                {
                    ZombieLogic zombie = zombieObject.GetComponent<ZombieLogic>();
                    if (zombie != null && zombie.IsActivated)
                    {
                        AddDanceEffect(zombie);
                    }
                }
            }

            // The events are subscribed only on the first cast, which pairs them with the single
            // unsubscribe in CastSkillOver.
            ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
            ZombieMoleLogic.OnMoleExitUnderground += ZombieMoleLogic_OnMoleExitUnderground;
        }
        else
        {
            // A recast while the skill is active gives no new effects to zombies already dancing;
            // it only lengthens the countdown.
            timer += Duration;
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        timer = Duration;
        // The predicate runs once per frame and counts timer down by scaled deltaTime. Time added
        // by a recast is therefore counted in the same wait.
        yield return new WaitUntil(
            () =>
            {
                if (timer < 0)
                    return true;
                timer -= Time.deltaTime;
                return false;
            }
        );

        CastSkillOver();
    }

    private void ZombieMoleLogic_OnMoleExitUnderground(ZombieMoleLogic zombieMole)
    {
        AddDanceEffect(zombieMole);
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        AddDanceEffect(zombie);
    }

    private void AddDanceEffect(ZombieLogic zombie)
    {
        if (ExecuteEvents.CanHandleEvent<IEffectable>(zombie.gameObject))
        {
            // Each zombie that starts dancing later still gets the full Duration, not the time
            // left on the countdown.
            battleEffectParam.duration = Duration;

            BattleEffectDance battleEffect =
                (BattleEffectDance)Singleton<BattleEffectPool>.Instance.Get(
                    BattleEffectName.dance, battleEffectParam, owner
                );
            if (battleEffect != null)
            {
                if (canSuckZombie)
                {
                    battleEffect.canBeSuckedToCenter = true;
                    battleEffect.suckForce = suckForce;
                    battleEffect.suckInterval = suckInterval;
                }
                ExecuteEvents.Execute<IEffectable>(zombie.gameObject, null, (x, y) => { x.Add(battleEffect, false); });
            }
        }
    }

    public override void CastSkillOver()
    {
        // The events are unsubscribed before the cleanup, so no zombie can be given a new effect
        // while effects are being removed.
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
        ZombieMoleLogic.OnMoleExitUnderground -= ZombieMoleLogic_OnMoleExitUnderground;

        base.CastSkillOver();

        if (SingleInstance<BattleController>.Instance != null &&
            SingleInstance<BattleController>.Instance.CurrentStage != null)
        {
            IEffectable[] zombies =
                SingleInstance<BattleController>.Instance.CurrentStage.GetComponentsInChildren<IEffectable>();
            foreach (var zombie in zombies)
            {
                var battleEffect = zombie.GetEffect(BattleEffectName.dance);
                if (battleEffect != null)
                    battleEffect.Die();
            }
        }
        
        if (owner != null && owner.MyGameObject != null)
        {
            ExecuteEvents.Execute<CharacterAnim>(
                owner.MyGameObject, null, (x, y) => { x.OnAnimDanceOver(); }
            );
        }
    }
}
