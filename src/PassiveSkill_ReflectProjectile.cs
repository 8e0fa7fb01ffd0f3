/*
 * Ties a reflect-projectile controller to the skill. The controller is shown while the skill is
 * enabled, and the level sets how many projectiles it blocks and whether it reflects damage back.
 */
using UnityEngine;

public class PassiveSkill_ReflectProjectile : PassiveSkill
{
    public int baseInterval = 20;
    public int intervalReduction = -3;
    float Interval
    {
        get
        {
            // The negative step shortens the interval: level 5 gives 20 − 12 = 8.
            return baseInterval + (level - 1) * intervalReduction;
        }
    }

    public int baseRefelctDamageMultipiler = 10;
    public int refelctDamageMultipilerGrowth = 10;

    public ReflectProjectileController controller;

    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            base.Level = value;
            // Below level 3, the setter leaves the controller's settings unchanged.
            if (level >= 3)
            {
                controller.maxBlockAmount = 2;

                controller.reflectToAttacker = true;
                // Level 3 gives 10, and each later level adds 10.
                controller.reflectDamageMultiplier = baseRefelctDamageMultipiler + (level - 3) * refelctDamageMultipilerGrowth;
            }
            if (level >= 5)
            {
                controller.maxBlockAmount = 3;
            }
        }
    }

    private void OnEnable()
    {
        if (controller != null)
        {
            controller.gameObject.SetActive(true);
        }
    }

    private void OnDisable()
    {
        if (controller != null)
        {
            controller.gameObject.SetActive(false);
        }
    }
}
