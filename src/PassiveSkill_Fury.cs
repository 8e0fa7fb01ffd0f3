/*
 * Polls the current hero every half second for as long as the component stays enabled. When its HP
 * fraction is at or below a threshold that grows with level, it adds a fury effect or raises that
 * effect's stack. Above the threshold it ends the effect. When the hero changes, it re-reads the
 * health and effectable components. Level 3 makes the effect stackable, and level 5 gives a
 * stronger starting degree when the hero is the last one standing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_Fury : PassiveSkill
{
    public BattleEffect.BasicParam furyEffect_param;

    public float baseHealthThreshold = 0.3f;
    public float healthThresholdIncrement = 0.05f;

    [Header("Lvl3+ Stackable")]
    public bool canStackFuryEffect;
    public int maxStackLevel = 5;

    [Header("Lvl5+ Last Hero Stand")]
    public bool enableLastHeroStand;
    public float effectMultiplier = 3;

    /// <summary>
    /// With the defaults, this is 0.3 at level 1 and 0.5 at level 5.
    /// </summary>
    float HealthThreshold { get { return baseHealthThreshold + (level - 1) * healthThresholdIncrement; } }

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;

            // These flags are only ever switched on, so lowering the level later does not clear
            // them.
            if (level >= 3) canStackFuryEffect = true;
            if (level >= 5) enableLastHeroStand = true;

        }
    }
    void OnEnable()
    {
        StartCoroutine(CheckHeroStateForFury());
    }

    private IEnumerator CheckHeroStateForFury()
    {
        Hero lastCharacter = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
        IHealth curHealth = lastCharacter.MyGameObject.GetComponent<IHealth>();
        IEffectable curEffectable = lastCharacter.MyGameObject.GetComponent<IEffectable>();


        // One WaitForSeconds is built once and reused for every tick.
        WaitForSeconds waitForNextTick = new WaitForSeconds(.5f);
        // Unity keeps a coroutine running after its component is disabled, so this check is what
        // ends the loop.
        while (this.enabled)
        {
            if (lastCharacter != Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero)
            {
                lastCharacter = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
                curHealth = lastCharacter.MyGameObject.GetComponent<IHealth>();
                curEffectable = lastCharacter.MyGameObject.GetComponent<IEffectable>();
            }

            // The float cast avoids integer division, which would give 0 for any HP below the
            // maximum.
            float hpRatio = (float)curHealth.CurrentHP / curHealth.MaxHP;

            if(hpRatio <= HealthThreshold)
            {
                AddFuryEffect(curEffectable, hpRatio, lastCharacter);
            }
            else
            {
                KillFuryEffect(curEffectable);
            }

            yield return waitForNextTick;
        }
    }


    private void AddFuryEffect(IEffectable effectable, float hpRatio, Hero hero)
    {
        BattleEffect effect = effectable.GetEffect(BattleEffectName.fury);

        if (effect == null)
        {

            HeroSequence heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
            // For example, with 3 heroes and 2 defeated, the degree becomes effectMultiplier,
            // which is 3 by default. A sequence with a single hero never qualifies.
            if(enableLastHeroStand && heroSequence.heros.Count > 1 && heroSequence.GetDefeatedHeroAmount() == heroSequence.heros.Count - 1)
            {
                furyEffect_param.initDegree = effectMultiplier;
            }
            else
            {
                furyEffect_param.initDegree = 1;
            }

            effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.fury, furyEffect_param, hero);
            if (canStackFuryEffect)
            {
                effect.IsStackable = true;
                effect.MaxStackLevel = maxStackLevel;
            }

            ExecuteEvents.Execute<IEffectable>(hero.MyGameObject, null, (x, y) => {
                x.Add(effect);
            });
        }

        else if (canStackFuryEffect)
        {

            // This only runs when the effect already exists, so the first tick creates the effect
            // and later ticks raise its stack. Example with 5 levels and threshold 0.5: a ratio of
            // 0.25 gives ceil(0.5 / 0.2) = 3, and a ratio of 0.05 gives ceil(4.5) = 5.
            float hpPerLevel = 1 / (float)maxStackLevel;
            int calculatedStackLevel = Mathf.CeilToInt((1 - (hpRatio / HealthThreshold)) / hpPerLevel);

            // The stack only ever rises here. Healing lowers it only by taking the hero above the
            // threshold, where the effect is ended.
            if(calculatedStackLevel > effect.StackLevel)
            {
                effect.AddStack(calculatedStackLevel - effect.StackLevel);
            }
        }
    }

    private void KillFuryEffect(IEffectable effectable)
    {
        BattleEffect effect = effectable.GetEffect(BattleEffectName.fury);

        if(effect != null)
        {
            effect.Die();
        }
    }
}
