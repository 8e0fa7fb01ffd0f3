/*
 * Runs the ranged attack for a boss that spits projectiles at its target, with its pace and
 * pattern set by the rage level from IEnragable. Each frame, Update retargets or faces the target
 * and, when the range check allows, SpitSkull starts an attack animation. The animation's hit
 * callback then fires either a fanned spread (ShootAmmo) or a timed burst (ShootBulletAround).
 * isAttacking stays true until that shot finishes, which blocks overlapping attacks.
 * ZombieDevourerSpellCaster supplies the stomach room and growth values that size and power the
 * spread. A melee overlap check and a damage helper are also exposed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
public class ZombieDevourerAttack : BasicCharacterRangeAttack {

    [Header("Sound Effects")]
    public AudioClip sfx_SpitSkeletons;    

    private ZombieDevourerSpellCaster devourerSpellCaster;
    private GenericCharacterBody characterBody;

    private IHealth health;
    private IEnragable enrable;

    [Header("Devourer Attack")]
    public float shootAmmoInterval = 0.1f;
    public float validMeleeAttackAreaRadius = 2f;
    public float meleeModeAttackSpeedMultiplier = 5f;
    public float shootAmmoForce = 200f;
    public float shootAmmoHeight = 1f;
    public float shootAmmoAngleDiff = 60f;
    public int minAmmoNum = 1;
    public int maxAmmoNum = 6;
    
    [Header("Enrage lvl 1")]
    public float state_1_AttackIntervalMultiplier = 0.7f;
    [Header("Enrage lvl 2")]
    public float state_2_ShootAmmoInterval = 0.2f;
    public float state_2_AttackIntervalMultiplier = 0.5f;
    public int state_2_AmmoNum = 10;

    private Vector3 directionToTarget;
    
    
    /// <summary>
    /// Caches sibling components; enrable and devourerSpellCaster are dereferenced every frame
    /// without null checks, so both components must sit on the same GameObject.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        characterBody = gameObject.GetComponent<GenericCharacterBody>();
        devourerSpellCaster = GetComponent<ZombieDevourerSpellCaster>();
        enrable = GetComponent<IEnragable>();

        m_Audio = GetComponent<AudioSource>();
    }

    protected override void Update()
    {
        // While attacks are blocked, for example while the spell caster is approaching or eating
        // food, any attack in progress is cancelled.
        if (!IsAttackable) {
            if (isAttacking) {
                StopAttack();
            }
            return;
        }
        // When the target is no longer attackable, the boss falls back to BattleController's
        // ShipStim; it only faces and attacks that target from the next frame.
        if (!IsTargetAttackable(attackTarget)) {
            SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim);
        }
        else {
            movable.RotateTo(attackTarget.transform.position, 1f);
            CalculateDistance(AttackTarget);

            if (CanRangeAttacK() && !isAttacking) {
                SpitSkull();
            }
        }

        // The interval multiplier is rewritten every frame from the rage level, so rage 2 makes
        // attacks come at half the base interval (0.5) and rage 1 at 0.7 of it.
        if (enrable.CurrentRageLevel == 1) {
            attackIntervalMultiplier = state_1_AttackIntervalMultiplier;
        }
        else if (enrable.CurrentRageLevel == 2) {
            attackIntervalMultiplier = state_2_AttackIntervalMultiplier;
        }
        else {
            attackIntervalMultiplier = 1f;
        }
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);

        if (active) {
            // Resets the per-shot ammo count each time the boss is activated; ShootAmmo
            // recalculates it anyway before every spread.
            CurrentAmmoNumForEachShoot = minAmmoNum;
            if (AttackTarget == null)
            {
                SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim);
            }
        }
        else {
            // Stops any running ShootBulletAround burst along with other coroutines.
            StopAllCoroutines();
        }
    }

    public override bool IsAttackable {
        get {
            // Also blocks attacks while the spell caster is approaching or eating food; the setter
            // only writes the base flag, so these conditions cannot be overridden by assignment.
            return base.IsAttackable && !devourerSpellCaster.IsApproachingToFood && !devourerSpellCaster.IsEatingFood;
        }
        set {
            base.IsAttackable = value;
        }
    }

    public void SpitSkull()
    {
        // Sets isAttacking and lastAttackTime first; Update will not start another attack until
        // OnAttackAnimHit or the burst coroutine clears isAttacking.
        isAttacking = true;
        currentDamageMultiplier = 1f;
        lastAttackTime = Time.time;
        if (enrable.CurrentRageLevel < 2)
        {
            // Random.Range with int bounds excludes the maximum, so below rage 2 the animation
            // index is 0 or 1; rage 2 always uses index 2.
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (target, y) => { target.OnAnimAttack(UnityEngine.Random.Range(0, 2), AttackInterval); });
        }
        else {
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (target, y) => { target.OnAnimAttack(2, AttackInterval); });
        }
    }

    public override void OnRangedAttackChargeAnimStart()
    {
        
    }

    public override void OnRangedAttackPrepareAnimStart()
    {
        
    }

    public override void OnAttackAnimHit()
    {
        // Below rage 2 the spread is fired at once and the attack ends here. At rage 2 the burst
        // coroutine clears isAttacking itself when it finishes.
        if (enrable.CurrentRageLevel < 2)
        {
            ShootAmmo();
            isAttacking = false;
            AudioManager.PlayAudio(m_Audio, sfx_SpitSkeletons);
        }
        else
            StartCoroutine(ShootBulletAround());
    }

    public override void ShootAmmo()
    {
        if (ammo == null)
        {
            return;
        }
        
        // The spread size grows with stomach room: 0 room gives 1 projectile and 3 gives 4. Rage 2
        // replaces this with state_2_AmmoNum.
        CurrentAmmoNumForEachShoot = devourerSpellCaster.CurrentStomachRoom + 1;
        if(enrable.CurrentRageLevel == 2)
        {
            CurrentAmmoNumForEachShoot = state_2_AmmoNum;
        }

        directionToTarget = (attackTarget.transform.position - transform.position).normalized;
        // The y component is overwritten after normalizing, so the launch direction tilts upward
        // by shootAmmoHeight and is no longer unit length.
        directionToTarget.y = shootAmmoHeight;
        float angleIncrement = shootAmmoAngleDiff * 2 / (CurrentAmmoNumForEachShoot + 1);
        for (int i = 0; i < CurrentAmmoNumForEachShoot; ++i) {

            if (attackTarget != null)
            {

                Vector3 spawnPosition = spawnAmmoTransform != null ? spawnAmmoTransform.position : transform.position + transform.forward * 0.5f;
                GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(ammo, spawnPosition);
                if (go != null)
                {
                    go.transform.rotation = Quaternion.Euler(UnityEngine.Random.Range(0, 360), 0, 0);
                    // Projectile tier follows the current rage level.
                    ExecuteEvents.Execute<IEvolvable>(go, null, (x, y) => { x.SetTier(enrable.CurrentRageLevel); });

                    IAmmo spawnedAmmo = go.GetComponent<IAmmo>();
                    spawnedAmmo.SetOwner(characterRef.GetClassInstance());
                    spawnedAmmo.SetAttackTarget(attackTarget);

                    Vector2 randomVec = UnityEngine.Random.insideUnitCircle;
                    // The destination is jittered only along world x, by a value between -1 and 1.
                    Vector3 destination = attackTarget.transform.position + randomVec.x * Vector3.right;

                    spawnedAmmo.MoveTo(destination, throwSpeed);

                    Rigidbody rigid = go.GetComponent<Rigidbody>();
                    if (rigid != null)
                    {
                        Vector3 shootingDirection;
                        float degree = angleIncrement * (i + 1) - shootAmmoAngleDiff;
                        shootingDirection = Quaternion.Euler(0, degree, 0) * directionToTarget;
                        // The square root of GrowupProgress is clamped to between 1 and 1.5. Any
                        // progress at or below 1 yields 1, 1.69 yields 1.3, and 2.25 or more
                        // yields 1.5.
                        float strengthMultiplier = Mathf.Clamp(Mathf.Sqrt(devourerSpellCaster.GrowupProgress), 1f, 1.5f);
                        rigid.AddForce(shootingDirection * shootAmmoForce * strengthMultiplier, ForceMode.Acceleration);
                    }
                }
            }
        }
    }

    public IEnumerator ShootBulletAround() {
        
        if (ammo == null)
        {
            isAttacking = false;
            yield break;
        }

        CurrentAmmoNumForEachShoot = state_2_AmmoNum;
        // Also stops early when isAttacking is cleared elsewhere, for example by the enrage
        // sequence setting IsAttacking false. With 10 projectiles at 0.2 s the burst lasts about 2
        // s.
        for (int i = 0; i < CurrentAmmoNumForEachShoot && isAttacking; ++i)
        {
            if (attackTarget != null)
            {
                Vector3 spawnPosition = spawnAmmoTransform != null ? spawnAmmoTransform.position : transform.position + transform.forward * 0.5f;
                GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(ammo, spawnPosition);
                if (go != null)
                {
                    go.transform.rotation = Quaternion.Euler(UnityEngine.Random.Range(0, 360), 0, 0);
                    ExecuteEvents.Execute<IEvolvable>(go, null, (x, y) => { x.SetTier(enrable.CurrentRageLevel); });

                    IAmmo spawnedAmmo = go.GetComponent<IAmmo>();
                    spawnedAmmo.SetOwner(characterRef.GetClassInstance());
                    spawnedAmmo.SetAttackTarget(attackTarget);

                    Vector2 randomVec = UnityEngine.Random.insideUnitCircle;
                    Vector3 destination = attackTarget.transform.position + randomVec.x * Vector3.right;

                    spawnedAmmo.MoveTo(destination, throwSpeed);

                    Rigidbody rigid = go.GetComponent<Rigidbody>();
                    if (rigid != null)
                    {
                        Vector3 shootingDirection = spawnAmmoTransform != null ? spawnAmmoTransform.forward : transform.forward;
                        rigid.AddForce(shootingDirection * shootAmmoForce * 1.5f, ForceMode.Acceleration);
                    }

                    AudioManager.PlayAudio(m_Audio, sfx_SpitSkeletons);
                }
            }
            yield return new WaitForSeconds(state_2_ShootAmmoInterval);
        }
        isAttacking = false;
    }

    public virtual int CheckAttackableTargetsInAttackArea()
    {
        // By default the sphere is centred in front of the boss, offset by its x scale; a
        // left-hand transform on the body overrides this.
        Vector3 position = transform.position + transform.forward * transform.localScale.x;
        if (characterBody != null && characterBody.leftHand != null)
        {
            position = characterBody.leftHand.position;
        }

        // Fills the damagableTargetsInAttackArea buffer and returns how many colliders were
        // written, never more than the buffer's length.
        int collideNum = Physics.OverlapSphereNonAlloc(position,
            validMeleeAttackAreaRadius,
            damagableTargetsInAttackArea,
            attackableLayer);

        return collideNum;
    }

    public virtual void ApplyDamageToTarget(GameObject target)
    {
        // Targets that carry a Character get a full DamageCalculator result scaled by
        // currentDamageMultiplier. Other targets receive Damage rounded up, with no relation and
        // the third constructor argument false.
        if (ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(target))
        {
            Character targetCharacter = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();

            CalculatedDamageData damageData = DamageCalculator.Calculate(
                characterRef.GetClassInstance(),
                targetCharacter,
                currentDamageMultiplier,
                gameObject);

            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => { x.OnApplyDamage(damageData, true); });
        }
        else
        {
            CalculatedDamageData damageData = new CalculatedDamageData(Mathf.CeilToInt(Damage), Relation.none, false, gameObject);
            ExecuteEvents.Execute<IOnAppyDamage>(target.gameObject, null, (x, y) => { x.OnApplyDamage(damageData, true); });
        }
    }
}
