using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The battle side of a flipper: each press hits the enemies touching the paddle with the current
/// hero's attack and blows them away along the kick direction. Handlers of beforeFlipperHitZombie
/// may change the damage and the kick before they are applied.
/// </summary>
[RequireComponent(typeof(FlipperPhysicalLogic))]
public class FlipperGameLogic : MonoBehaviour
{
    public delegate void BeforeFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, ref CalculatedDamageData damageData, ref Vector3 kickZombieDirection, ref float kickZombieForce);
    public delegate void AfterFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, CalculatedDamageData damageData);

    public static event BeforeFlipperHitZombie beforeFlipperHitZombie;
    public static event AfterFlipperHitZombie afterFlipperHitZombie;

    public float damageMultiplier = 1f;
    public float kickZombieForce = 500f;
    /// <summary>
    /// Seconds a hit enemy stays knocked up.
    /// </summary>
    public float blowIntoAirDuration = 1.5f;

    protected FlipperPhysicalLogic physical;

    public FlipperPhysicalLogic Physical { get { return physical; } }

    protected virtual void Awake()
    {
        physical = GetComponent<FlipperPhysicalLogic>();
    }

    protected virtual void OnEnable()
    {
        FlipperPhysicalLogic.OnFlipperPressed += HandleOnFlipperPressed;
    }

    protected virtual void OnDisable()
    {
        FlipperPhysicalLogic.OnFlipperPressed -= HandleOnFlipperPressed;
    }

    void HandleOnFlipperPressed(FlipperPhysicalLogic sender, ShipItemSlot slot)
    {
        if (sender != physical)
            return;
        foreach (Collider other in physical.GetTouchingColliders(GlobalSettings.enemyLayer))
        {
            HitZombie(other.gameObject);
        }
    }

    /// <summary>
    /// Damages the enemy and blows it away, unless it ignores flipper hits or is dead.
    /// </summary>
    public void HitZombie(GameObject zombie)
    {
        DamagableZombieLogic damagable = zombie.GetComponent<DamagableZombieLogic>();
        IHealth health = zombie.GetComponent<IHealth>();
        if ((damagable != null && damagable.IgnoreFlipperHit) || (health != null && health.IsDead))
            return;

        IAttributeContainerReference<Character> reference = zombie.GetComponent<IAttributeContainerReference<Character>>();
        Character defender = reference != null ? reference.GetClassInstance() : null;
        Character attacker = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
        CalculatedDamageData damageData = DamageCalculator.Calculate(attacker, defender, damageMultiplier, gameObject, DamageCalculator.Param.Physic);
        Vector3 kickDirection = FlipperPhysicalLogic.GetKickDirection(physical.kickAnchor.position, zombie.transform.position);
        float kickForce = kickZombieForce;

        if (beforeFlipperHitZombie != null)
            beforeFlipperHitZombie(this, zombie, ref damageData, ref kickDirection, ref kickForce);

        ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, (x, y) => x.OnApplyDamage(damageData, true));
        if (damagable != null)
            damagable.OnFlipperHit(this);

        bool blown = false;
        ExecuteEvents.Execute<IFaintable>(zombie, null, (x, y) => blown |= x.BlowIntoAir(blowIntoAirDuration, true, null));
        Rigidbody body = zombie.GetComponent<Rigidbody>();
        if (blown && body != null)
            body.AddForce(kickDirection * kickForce, ForceMode.Impulse);

        if (afterFlipperHitZombie != null)
            afterFlipperHitZombie(this, zombie, damageData);
    }
}
