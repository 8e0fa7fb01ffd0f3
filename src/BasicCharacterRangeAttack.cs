using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Ranged attacker: once its target is within attack range and the cooldown has passed, it plays
/// the attack animation, whose hit callback fires CurrentAmmoNumForEachShoot ammos at the target.
/// Damage, range and interval come from the character's attributes.
/// </summary>
public class BasicCharacterRangeAttack : AbstracterCharacterAttackable
{
    [Header("Range Attack")]
    public GameObject ammo;
    public Transform spawnAmmoTransform;
    public float throwSpeed = 10f;
    /// <summary>
    /// Sideways spread, in world units, between the ammos of one shot.
    /// </summary>
    public float ammoSpread = 0.5f;
    public AudioClip sfx_rangedAttack;

    protected IMovable movable;
    protected IFaintable faintable;
    protected IStimulatable stimulatable;
    protected ICrawl crawl;
    protected ISpellCaster spellCaster;
    protected Collider[] damagableTargetsInAttackArea;
    /// <summary>
    /// Scales the attack interval; below 1 attacks come faster.
    /// </summary>
    protected float attackIntervalMultiplier = 1f;
    protected int attackAmount;

    public int CurrentAmmoNumForEachShoot { get; set; } = 1;

    /// <summary>
    /// Shots fired since the character was enabled.
    /// </summary>
    public int AttackAmount { get { return attackAmount; } }

    protected CustomAttribute GetCharacterAttribute(int id)
    {
        Character character = characterRef != null ? characterRef.GetClassInstance() : null;
        return character != null ? character.GetAttribute(id) : null;
    }

    public override int Damage
    {
        get
        {
            CustomAttribute attribute = GetCharacterAttribute(E_AttributeType.charcter_Damage);
            return attribute != null ? (int)attribute.CurrentValue : 1;
        }
    }

    public override float AttackRange
    {
        get
        {
            CustomAttribute attribute = GetCharacterAttribute(E_AttributeType.charcter_AttackRange);
            return attribute != null ? attribute.CurrentValue : 5f;
        }
    }

    /// <summary>
    /// Floored at 0.2 seconds; 5 seconds without the attribute.
    /// </summary>
    protected override float AttackInterval
    {
        get
        {
            CustomAttribute attribute = GetCharacterAttribute(E_AttributeType.charcter_AttackInterval);
            return Mathf.Max(0.2f, (attribute != null ? attribute.CurrentValue : 5f) * attackIntervalMultiplier);
        }
    }

    public override bool IsAttackable
    {
        get
        {
            return isActivated && isAttackable
                && !SingleInstance<BattleController>.Instance.PauseZombieBehavior
                && (faintable == null || !faintable.InFaint)
                && (stimulatable == null || !stimulatable.IsStimulated)
                && (crawl == null || !crawl.isCrawling)
                && (spellCaster == null || !spellCaster.isCastingSpell);
        }
        set { isAttackable = value; }
    }

    protected override void Awake()
    {
        base.Awake();
        damagableTargetsInAttackArea = new Collider[20];
        movable = GetComponent<IMovable>();
        faintable = GetComponent<IFaintable>();
        stimulatable = GetComponent<IStimulatable>();
        crawl = GetComponent<ICrawl>();
        spellCaster = GetComponent<ISpellCaster>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        attackAmount = 0;
    }

    protected override void Update()
    {
        if (!IsAttackable)
        {
            if (isAttacking)
                StopAttack();
            return;
        }
        // An enemy that loses its target turns on the ship.
        if (!IsTargetAttackable(attackTarget))
        {
            SetAttackTarget(CustomMethods.HasLayer(gameObject, GlobalSettings.enemyLayer) ? SingleInstance<BattleController>.Instance.ShipStim : null);
            return;
        }
        CalculateDistance(attackTarget);
        if (CanRangeAttacK())
        {
            isAttacking = true;
            currentDamageMultiplier = 1f;
            lastAttackTime = Time.time;
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimAttack(0, AttackInterval));
        }
    }

    public bool CanRangeAttacK()
    {
        return !isAttacking && !InCoolDown && attackTarget != null && distanceToTarget <= AttackRange;
    }

    /// <summary>
    /// Animation callback as the attack winds up: the character turns to its target.
    /// </summary>
    public virtual void OnRangedAttackPrepareAnimStart()
    {
        if (attackTarget != null && movable != null)
            movable.RotateTo(attackTarget.transform.position, 10f);
    }

    /// <summary>
    /// Animation callback as the shot is charged: a target lost by now cancels the attack.
    /// </summary>
    public virtual void OnRangedAttackChargeAnimStart()
    {
        if (!IsTargetAttackable(attackTarget))
            StopAttack();
    }

    public override void OnAttackAnimHit()
    {
        if (!isAttacking)
            return;
        ShootAmmo();
        isAttacking = false;
        attackAmount++;
        if (m_Audio != null && sfx_rangedAttack != null)
            AudioManager.PlayAudio(m_Audio, sfx_rangedAttack);
    }

    /// <summary>
    /// Fires CurrentAmmoNumForEachShoot ammos at the target, spread sideways around it.
    /// </summary>
    public virtual void ShootAmmo()
    {
        if (ammo == null || attackTarget == null)
            return;
        Vector3 spawnPosition = spawnAmmoTransform != null ? spawnAmmoTransform.position : transform.position + transform.forward * 0.5f;
        Vector3 side = Vector3.Cross(Vector3.up, attackTarget.transform.position - transform.position).normalized;
        for (int i = 0; i < CurrentAmmoNumForEachShoot; i++)
        {
            GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(ammo, spawnPosition);
            if (go == null)
                continue;
            IAmmo spawnedAmmo = go.GetComponent<IAmmo>();
            if (spawnedAmmo == null)
                continue;
            spawnedAmmo.SetOwner(characterRef.GetClassInstance());
            spawnedAmmo.SetAttackTarget(attackTarget);
            float offset = (i - (CurrentAmmoNumForEachShoot - 1) * 0.5f) * ammoSpread;
            spawnedAmmo.MoveTo(attackTarget.transform.position + side * offset, throwSpeed);
        }
    }
}
