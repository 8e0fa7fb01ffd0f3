/*
 * While enabled, pushes a level-scaled low-health threshold and damage multiplier into
 * BattleController, together with the flag that shows zombie HP bars at low health. Disabling
 * restores 0, 1 and false.
 */
using UnityEngine;

public class PassiveSkill_BullyLowHpEnemy : PassiveSkill
{
    public float baseHealthThreshold = 0.3f;
    public float healthThresholdIncrement = 0.05f;

    public float baseDamageMultiplier = 0.5f;
    public float damageMultiplierIncrement = 0.15f;

    /// <summary>
    /// The threshold is capped at 0.5; with the defaults, level 3 gives 0.4 and level 5 reaches
    /// 0.5. The multiplier at level 5 is 0.5 + 4 × 0.15 = 1.1.
    /// </summary>
    public float fatalHealthThreshold { get { return Mathf.Min(baseHealthThreshold + (level - 1) * healthThresholdIncrement, 0.5f); } }
    public float fatalDamageMultiplier { get { return baseDamageMultiplier + (level - 1) * damageMultiplierIncrement; } }

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;

            // The values are written immediately, so a level change takes effect without
            // re-enabling.
            BattleController.Instance.fatalHealthThreshold = fatalHealthThreshold;
            BattleController.Instance.fatalDamageMultiplier = fatalDamageMultiplier;
        }
    }
    private void OnEnable()
    {
        BattleController.Instance.fatalHealthThreshold = fatalHealthThreshold;
        BattleController.Instance.fatalDamageMultiplier = fatalDamageMultiplier;
        BattleController.Instance.showZombieHpBarInLowHp = true;
    }

    private void OnDisable()
    {
        BattleController.Instance.fatalHealthThreshold = 0;
        BattleController.Instance.fatalDamageMultiplier = 1;
        BattleController.Instance.showZombieHpBarInLowHp = false;
    }
}
