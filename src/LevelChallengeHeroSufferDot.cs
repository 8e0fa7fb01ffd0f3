/*
 * Trades a hero attack boost for a slow health drain. StartTracking adds an attack multiplier to
 * every hero in the player's sequence and to heroes added during battle. It also starts a
 * coroutine that periodically removes health from living heroes while zombies are alive.
 * StopTracking unsubscribes, removes the multiplier from the sequence and stops the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
public class LevelChallengeHeroSufferDot : LevelChallengeMod
{
    #region Private fields

    /// <summary>
    /// One shared modifier, built in the constructor, so the same instance can later be removed
    /// from each hero.
    /// </summary>
    AttributeModifier atkMod;

    Coroutine mainCoroutine;

    /// <summary>
    /// Damage per tick starts at 1 and grows by damageGrowth up to maxDamage.
    /// </summary>
    int baseDamage = 1;
    int damageGrowth = 1;
    int maxDamage = 5;
    /// <summary>
    /// Seconds that must pass since the last growth before damage rises again.
    /// </summary>
    int damageGrowthInterval = 120;

    /// <summary>
    /// Seconds between drain ticks.
    /// </summary>
    int interval = 5;

    float atkModValue = 0.2f;

    #endregion Private fields

    #region Constructor

    public LevelChallengeHeroSufferDot() : base()
    {
        type = Type.heroSufferDot;
        atkMod = new AttributeModifier(1 + atkModValue, AttributeModifierAlgorithmType.LinearMultiplication);
    }

    #endregion Constructor

    #region Public methods

    public override void StartTracking()
    {
        base.StartTracking();

        // modify hero's original atk based on atkModValue
        foreach (var h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            h.GetAttribute(AttributeType.heroAttack).AddModifier(atkMod);
        }
        // modify hero's secondary atk based on atkModValue
        HeroSequence.OnHeroAddedInBattle += HeroSequence_OnHeroAddedInBattle;
        // The handle is kept so StopTracking can stop this coroutine.
        mainCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(MainCoroutine());
    }

    public override void StopTracking()
    {
        // Unsubscribing before the removal loop means no hero can receive the modifier after it
        // has been taken off.
        HeroSequence.OnHeroAddedInBattle -= HeroSequence_OnHeroAddedInBattle;
        foreach (var h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            h.GetAttribute(AttributeType.heroAttack).RemoveModifier(atkMod);
        }
        base.StopTracking();

        if (mainCoroutine != null)
        {
            SingleInstance<BattleController>.Instance.StopCoroutine(mainCoroutine);
            mainCoroutine = null;
        }
    }

    #endregion Public methods

    #region Private methods

    private void HeroSequence_OnHeroAddedInBattle(Hero h)
    {
        if (h != null)
        {
            h.GetAttribute(AttributeType.heroAttack).AddModifier(atkMod);
        }
    }

    IEnumerator MainCoroutine()
    {
        WaitForSeconds waitForNextTick = new WaitForSeconds(interval);
        int currentDamage = baseDamage;
        float lastDamageGrowthTime = Time.time;

        while (true)
        {
            // Waiting first means the first drain happens one interval after tracking begins.
            yield return waitForNextTick;
            // hero continously lose health over time
            if (!SingleInstance<BattleController>.Instance.InCinematic 
                && SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count > 0) 
            {
                
                // increment debuff damage over time
                if (currentDamage < maxDamage && Time.time - lastDamageGrowthTime > damageGrowthInterval)
                {
                    // Growth is tested only on ticks that pass the cinematic and zombie checks.
                    // With 5-second ticks, the first increase lands on the first such tick more
                    // than 120 seconds in, and damage climbs 1, 2 and so on up to 5.
                    currentDamage += damageGrowth;
                    lastDamageGrowthTime = Time.time;
                }

                // apply debuff to all alive heros
                foreach (var h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
                {
                    if (h.MyHealth.IsDead)
                    {
                        continue;
                    }
                    if (h.MyHealth.CurrentHP > 1)
                    {
                        // Health never drops below 1: a hero with 3 HP facing damage 5 loses 2 and
                        // stays at 1. Heroes already at 1 HP are skipped.
                        h.MyHealth.CurrentHP -= Mathf.Min(currentDamage, h.MyHealth.CurrentHP - 1);
                    }
                }
            }
        }
    }

    #endregion Private methods
}
