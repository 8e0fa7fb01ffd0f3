/*
 * Raises an attribute by a level-scaled amount through the base class. From level 3 it also heals
 * one hero at a fixed interval while the battle state is inStage. The healing loop starts on
 * enable, alongside the base class's start-up routine.
 */
using UnityEngine;
using System.Collections;

public class PassiveSkill_BoostHealth : PassiveSkill_BoostAttribute
{
    [Header("Boost Health")]
    public int baseModValue = 10;
    public int modValueIncrement = 5;

    public bool doRegenerateHp = false;
    [Header("Level 3+ CurrentHero regenrate hp")]
    public float regenHpInterval = 5f;
    public int baseHeroRegenHp = 3;
    public int heroRegenHpIncrement = 3;

    /// <summary>
    /// Healing is counted from level 3, where it begins. With the defaults, level 3 heals 3 and
    /// level 5 heals 3 + 2 × 3 = 9.
    /// </summary>
    protected int HpRegeneration { get { return baseHeroRegenHp + (level - 3) * heroRegenHpIncrement; } }
    protected override float ModifierValue { get { return baseModValue + (level - 1) * modValueIncrement; } }

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            if (level >= 3)
                doRegenerateHp = true;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        StartCoroutine(RegenerateHpCoroutine());
    }
    protected virtual IEnumerator RegenerateHpCoroutine()
    {
        // The wait object is created once, so regenHpInterval is read only when the routine
        // starts.
        WaitForSeconds waitForRegen = new WaitForSeconds(regenHpInterval);
        while (true)
        {
            yield return waitForRegen;
            BattleController battleControler = BattleController.Instance;
            if (doRegenerateHp && battleControler.CurrentBattleState == BattleController.State.inStage)
            {
                var player = GlobalGameController.Instance.CurrentPlayer;

                // Picks the living hero with the lowest CurrentHP that is below its MaxHP; if none
                // qualifies, the current hero is healed. For example, heroes at 300/500, 120/400
                // and a dead one give the hero at 120.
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
                HealHero(heroNeedHeal);
            }
        }
    }
    private void HealHero(Hero h)
    {
        IHealth healthComp = h.MyHealth;
        healthComp.OnHealed(HpRegeneration);
    }
}
