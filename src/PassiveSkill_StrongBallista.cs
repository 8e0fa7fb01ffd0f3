/*
 * Adds damage and a distance-scaled knockback when a ballista-shot pinball hits a zombie. While
 * enabled it listens to PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot. Zombies beyond
 * the far band, measured from the ship, are ignored entirely. Otherwise the zombie takes
 * level-scaled extra damage. When the zombie can be physically affected and the cannon bonus is
 * on, the default hit handling is replaced: the zombie is blown into the air and its rigidbody is
 * pushed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_StrongBallista : PassiveSkill
{
    public DamageCalculator.Param damageParam;

    public float baseForce = 2.5e+7f;
    public float forceIncrement = 2e+6f;
    public Vector3 forceDirection = new Vector3(0, 0.4f, -1);

    public const float KNOCK_FORCE_FAR_MULTIPLIER = 0.5f;
    public const float KNOCK_FORCE_MID_MULTIPLIER = 0.8f;
    public const float KNOCK_DISTANCE_FAR = 22.5f;
    public const float KNOCK_DISTANCE_MID = 17.5f;
    public const float KNOCK_DISTANCE_NEAR = 10f;

    public float baseDamageMultiplier = 0.5f;
    public float damageMultiplierGrowth = 0.3f;

    private float KickForce
    {
        get
        {
            // Level 1 gives 2.5e7, and level 3 gives 2.5e7 + 2 × 2e6 = 2.9e7.
            return baseForce + forceIncrement * (level - 1);
        }
    }

    private float GetForceMultiplier(Vector3 targetPos)
    {
        // Only the z gap to the ship counts. A gap of 10 or less gives full force, 17.5 or less
        // gives 0.8, and 22.5 or less gives 0.5. Anything farther returns 0.
        float dist = Mathf.Abs(targetPos.z - SingleInstance<BattleController>.Instance.Ship.transform.position.z);
        if (dist <= KNOCK_DISTANCE_NEAR)
            return 1f;
        else if (dist <= KNOCK_DISTANCE_MID)
            return KNOCK_FORCE_MID_MULTIPLIER;
        else if (dist <= KNOCK_DISTANCE_FAR)
            return KNOCK_FORCE_FAR_MULTIPLIER;

        return 0f;
    }

    private void OnEnable()
    {
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += PinballPhysicalLogic_onPinballHitZombieFromBallistaShoot;
    }

    private void OnDisable()
    {
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= PinballPhysicalLogic_onPinballHitZombieFromBallistaShoot;
    }

    private void PinballPhysicalLogic_onPinballHitZombieFromBallistaShoot(PinballPhysicalLogic pinball, GameObject zombie, ref bool keepDefaultLogic)
    {
        float forceMultiplier = GetForceMultiplier(zombie.transform.position);
        if (forceMultiplier <= 0f)
            return;

        Character targetCharacter = null;
        var characterReference = zombie.GetComponent<IAttributeContainerReference<Character>>();
        if (characterReference != null)
            targetCharacter = characterReference.GetClassInstance();

        // Level 1 gives 0.5, and level 3 gives 0.5 + 2 × 0.3 = 1.1.
        damageParam.attackMultiplier = baseDamageMultiplier + (level - 1) * damageMultiplierGrowth;
        var extraDamage = DamageCalculator.Calculate(owner, targetCharacter, 1f, this.gameObject, damageParam);

        ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, (x, y) => x.OnApplyDamage(extraDamage));

        //kick zombie super hard
        IFaintable faintable = zombie.GetComponent<IFaintable>();
        if (faintable != null && faintable.CanAffectPhysicalEffect &&
            SingleInstance<BattleController>.Instance.enableCannonBonus)
        {
            // This is set as soon as the kick is chosen, even if no rigidbody is found below.
            keepDefaultLogic = false;
            var zombieRigidbody = zombie.GetComponentInChildren<Rigidbody>();
            if (zombieRigidbody != null)
            {
                // After phase 1, the zombie's attack target is cleared before it is launched.
                if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase > 1)
                    ExecuteEvents.Execute<IAttackable>(zombie, null, (x, y) => x.SetAttackTarget(null));

                ExecuteEvents.Execute<IFaintable>(zombie, null, (x, y) => x.BlowIntoAir(3f, true));
                float force = KickForce * forceMultiplier;
                // forceDirection is not normalized (its length is about 1.08). At level 3 and 15
                // units away, the push is about 2.9e7 × 0.8 × 1.08 ≈ 2.5e7.
                zombieRigidbody.AddForce(forceDirection * force);
            }
        }
    }
}
