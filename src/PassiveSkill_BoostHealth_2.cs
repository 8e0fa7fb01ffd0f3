/*
 * Replaces the parent's healing loop with the same choice of hero but a larger heal. A share of
 * the hero's MaxHP is added to the flat amount. From lowhp_level on, the total is multiplied up
 * while the hero is at or under a low-health threshold.
 */
using UnityEngine;
using System.Collections;

public class PassiveSkill_BoostHealth_2 : PassiveSkill_BoostHealth
{
    [Header("Propotional Hp")]
    public float propotionalHp_multiplier = 0.01f;

    [Header("More hp regen at low hp")]
    public int lowhp_level = 5;
    public float lowhp_threshold = 0.2f;
    public float lowhp_multiplier_max = 4f;
    public float lowhp_multiplier_min = 1.5f;

    protected override IEnumerator RegenerateHpCoroutine()
    {
        WaitForSeconds waitForRegen = new WaitForSeconds(regenHpInterval);
        while (true)
        {
            yield return waitForRegen;
            BattleController battleControler = BattleController.Instance;
            if (doRegenerateHp && battleControler.CurrentBattleState == BattleController.State.inStage)
            {
                var player = GlobalGameController.Instance.CurrentPlayer;

                int lowestHp = 99999;
                Hero heroNeedHeal = player.CurrentHero;
                for (int i = 0; i < player.heroSequence.heros.Count; i++)
                {
                    Hero h = player.heroSequence.heros[i];
                    IHealth healthComp = h.MyHealth;
                    if (!healthComp.IsDead && healthComp.CurrentHP < lowestHp && healthComp.CurrentHP < healthComp.MaxHP)
                    {
                        lowestHp = healthComp.CurrentHP;
                        heroNeedHeal = h;
                    }
                }
                HealHero(heroNeedHeal, HpRegenMultiplier(heroNeedHeal.MyHealth));
            }
        }
    }
    float HpRegenMultiplier(IHealth health)
    {
        float multiplier = 1f;
        if (health == null)
            return multiplier;

        // The float cast avoids integer division. The resulting fraction, divided by the
        // threshold, becomes the Lerp input.
        float propotionHp = (float)health.CurrentHP / health.MaxHP;
        if (level >= lowhp_level && health.CurrentHP <= Mathf.RoundToInt(health.MaxHP * lowhp_threshold))
        {
            // Lerp runs from the max multiplier at 0 HP down to the min at the threshold, with t
            // clamped. For example, at 60/500 HP, 0.12 / 0.2 = 0.6 gives 4 + (1.5 − 4) × 0.6 =
            // 2.5.
            multiplier = Mathf.Lerp(lowhp_multiplier_max, lowhp_multiplier_min, propotionHp / lowhp_threshold);
        }
        return multiplier;
    }
    private void HealHero(Hero h, float multiplier)
    {
        IHealth healthComp = h.MyHealth;
        // Continuing that example at level 5 with the parent's defaults: 9 + 500 × 0.01 = 14, and
        // 14 × 2.5 gives a heal of 35.
        float regenValue = HpRegeneration + h.MyHealth.MaxHP * propotionalHp_multiplier;
        healthComp.OnHealed(Mathf.RoundToInt(regenValue * multiplier));
    }
}
