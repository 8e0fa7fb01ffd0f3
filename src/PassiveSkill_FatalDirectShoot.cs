/*
 * Listens for ball hits. It only acts on direct shots at enemy-layer objects that carry zombie,
 * damage and health components. For those it rolls a random value whose range depends on how close
 * the zombie is to the ship along z, and the weight object judges the roll and is told of each
 * success or failure. On success it calculates damage with a multiplier that grows with level,
 * applies it, and shows a red popup with the amount. If the zombie died and its faint handler
 * reports it was blown into the air, its rigidbody is pushed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_FatalDirectShoot : PassiveSkill
{
    public DamageCalculator.Param damageParam;
    public Weight fatalWeight;
    public float maxDistance = 30;
    public float minDistance = 5f;
    public float baseChance = 0.02f;
    public float chanceIncrement = 0.01f;
    public float baseDamageMultiplier = 15f;
    public float damageMultiplierIncrement = 4f;
    public float kickZombieForce = 1500000f;
    public Vector3 kickZombieDirection = new Vector3(0f, 1f, -0.5f);

    public int randomUpperBoundMax = 200;
    public int randomUpperBoundMin = 100;

    /// <summary>
    /// With the defaults, the chance runs from 0.02 at level 1 to 0.06 at level 5, and the damage
    /// multiplier from 15 to 31.
    /// </summary>
    float FatalChance { get { return baseChance + (level - 1) * chanceIncrement; } }
    float DamageMultiplier { get { return baseDamageMultiplier + (level - 1) * damageMultiplierIncrement; } }

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;

            float newChance = FatalChance;
            // Both weight values come from the chance, scaled and then truncated by the int casts.
            // The fail modifier is six tenths of the chance expressed as a percent.
            fatalWeight.currentValue = (int)(FatalChance * 100);
            fatalWeight.valueMod_fail = (int)(6 * newChance * 10);
        }
    }
    void OnEnable()
    {
        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
    }

    private void OnDisable()
    {
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
    }

    private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
    {
        if (!target.HasLayer(GlobalSettings.enemyLayer)) return;

        if (!isDirectShoot) return;

        ZombieLogic zombie = target.GetComponent<ZombieLogic>();
        if (zombie == null) return;

        IOnAppyDamage iOnAppyDamage = target.GetComponent<IOnAppyDamage>();
        if (iOnAppyDamage == null) return;

        IHealth health = target.GetComponent<IHealth>();
        if (health == null) return;

        Vector3 zombiePosition = target.transform.position;
        // Only the gap along z counts; x and y offsets are ignored.
        float distance = Mathf.Abs(zombiePosition.z - SingleInstance<BattleController>.Instance.Ship.transform.position.z);

        // With the defaults, a distance of 5 or less gives 1 after the inversion and a bound of
        // 200. A distance of 17.5 gives 0.5 and a bound of 150. A distance of 30 or more gives 0
        // and a bound of 100.
        float distancePercent = (distance - minDistance) / (maxDistance - minDistance);
        distancePercent = 1f - Mathf.Clamp01(distancePercent);

        int randomUpperBound = Mathf.Clamp((int)(randomUpperBoundMin + distancePercent * (randomUpperBoundMax - randomUpperBoundMin)),
            randomUpperBoundMin, randomUpperBoundMax);

        // The int overload of Random.Range excludes its upper bound, so the value lies between 0
        // and randomUpperBound - 1.
        int randomValue = Random.Range(0, randomUpperBound);

        if (!fatalWeight.CompareValue(randomValue))
        {
            fatalWeight.OnFail();
            return;
        }
        fatalWeight.OnSuccess();

        // Damage is computed from the owner against the zombie's class instance, scaled by the
        // level multiplier.
        CalculatedDamageData damageData = DamageCalculator.Calculate(owner, zombie.GetClassInstance(), DamageMultiplier, gameObject, damageParam);
        
        iOnAppyDamage.OnApplyDamage(damageData, true);

        Vector2 screenPos = Camera.main.WorldToScreenPoint(ObjectPhysicScale.GetGameObjectPhysicTop(target));
        string txt = string.Format("{0} {1}", Singleton<TextDatabase>.Instance.uielementData.fatal, damageData.damage);
        SingleInstance<PinballUtility>.Instance.PopupIndicator(screenPos, txt, 55f, false, Color.red);

        if (health.IsDead)
        {
            bool blowIntoAir = false;
            // The flag keeps whatever the IFaintable handler on the target returns. If no handler
            // is found, it stays false and no force is applied.
            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => {
                blowIntoAir = x.BlowIntoAir(3f, false);
            });

            if (blowIntoAir)
            {
                Rigidbody rb = target.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    // With the defaults, this is an upward and backward push of 1.5e6 along (0, 1,
                    // -0.5).
                    rb.AddForce(kickZombieDirection * kickZombieForce);
                }
            }
        }
    }
}
