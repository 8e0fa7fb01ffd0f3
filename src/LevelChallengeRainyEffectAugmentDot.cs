/*
 * While the stage weather is rainy, hurts the current hero once per second if it is a fire hero
 * and heals it if it is a water hero. StartTracking starts MainCoroutine on the BattleController
 * and keeps its handle, and StopTracking stops it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class LevelChallengeRainyEffectAugmentDot : LevelChallengeMod
{
    Coroutine mainCoroutine;

    /// <summary>
    /// Applied only while the hero has more than 1 HP, so with damage 1 health bottoms out at 1.
    /// </summary>
    int damageToFireHero = 1;
    int healToWaterHero = 1;
    int interval = 1;
    public LevelChallengeRainyEffectAugmentDot() : base()
    {
        type = Type.rainyEffectAugmentDot;
    }

    public override void StartTracking()
    {
        base.StartTracking();

        mainCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(MainCoroutine());
    }

    public override void StopTracking()
    {
        base.StopTracking();

        if (mainCoroutine != null)
        {
            SingleInstance<BattleController>.Instance.StopCoroutine(mainCoroutine);
            mainCoroutine = null;
        }
    }

    IEnumerator MainCoroutine()
    {
        WaitForSeconds waitForNextTick = new WaitForSeconds(interval);
        while (true)
        {
            yield return waitForNextTick;

            if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentWeather == Weather.rainy)
            {
                Hero CurrentHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
                // continue skips straight to the next one-second wait.
                if (CurrentHero.MyHealth == null || CurrentHero.MyHealth.IsDead)
                {
                    continue;
                }
                if (CurrentHero.Element == ElementType.Fire && CurrentHero.MyHealth.CurrentHP > 1)
                {
                    CurrentHero.MyHealth.CurrentHP -= damageToFireHero;
                }
                if (CurrentHero.Element == ElementType.Water)
                {
                    // Healing goes through OnHealed rather than setting CurrentHP directly.
                    CurrentHero.MyHealth.OnHealed(healToWaterHero);
                }
            }
        }
    }
}
