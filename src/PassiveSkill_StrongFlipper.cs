/*
 * Strengthens flipper hits on zombies and, from a set level, extends the knockdown of zombies
 * still in the air. The before-hit handler scales the kick force and adds flat damage through ref
 * parameters. The after-hit handler subscribes to the zombie's fall event. On landing, the fall
 * handler unsubscribes and makes the zombie faint for extraKnockDown_Duration. The handlers are
 * virtual so subclasses can change either step.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_StrongFlipper : PassiveSkill
{
    public float baseExtraForceMultiplier = 0.11f;
    protected float ExtraForceMultiplier
    {
        get
        {
            // Level 1 gives 1.11×, and level 3 gives 1 + 0.11 + 2 × 0.1 = 1.31×.
            return 1 + baseExtraForceMultiplier + (level - 1) * extraForceIncrement;
        }
    }
    public float extraForceIncrement = 0.1f;

    public int baseExtraDamage = 20;
    protected int ExtraDamage
    {
        get
        {
            // Level 1 adds 20, and level 3 adds 20 + 2 × 20 = 60.
            return baseExtraDamage + (level - 1) * extraDamageIncrement;
        }
    }
    public int extraDamageIncrement = 20;


    [Header("Extra knockdown duration")]
    public int extraKnockDown_level = 5;
    public int extraKnockDown_Duration = 4;
    
    protected virtual void OnEnable()
    {
        FlipperGameLogic.beforeFlipperHitZombie += BeforeFlipperHitZombie;
        FlipperGameLogic.afterFlipperHitZombie += AfterFlipperHitZombie;
    }

    protected virtual void OnDisable()
    {
        FlipperGameLogic.beforeFlipperHitZombie -= BeforeFlipperHitZombie;
        FlipperGameLogic.afterFlipperHitZombie -= AfterFlipperHitZombie;
    }

    protected virtual void BeforeFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, ref CalculatedDamageData damageData, ref Vector3 kickZombieDirection, ref float kickZombieForce)
    {
        kickZombieForce = kickZombieForce * ExtraForceMultiplier;
        damageData.damage += ExtraDamage;
    }

    protected virtual void AfterFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, CalculatedDamageData damageData)
    {
        if (level >= extraKnockDown_level && extraKnockDown_Duration > 0)
        {
            var zombieLogic = zombie.GetComponent<ZombieLogic>();
            // Only zombies still airborne after the hit get the faint. Grounded zombies are left
            // alone.
            if (zombieLogic != null && zombieLogic.isInTheAir)
                zombieLogic.delegateOnFallOnGround += OnFallOnGround;
        }
    }

    void OnFallOnGround(GameObject zombie, CharacterPhysics characterPhysics)
    {
        if (zombie == null)
            return;

        var zombieLogic = zombie.GetComponent<ZombieLogic>();
        if (zombieLogic != null)
        {
            // Unsubscribes before the faint so that each subscription triggers it once.
            zombieLogic.delegateOnFallOnGround -= OnFallOnGround;
            zombieLogic.EnterFaint(extraKnockDown_Duration);
        }
    }
}
