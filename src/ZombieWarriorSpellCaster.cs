/*
 * class ZombieWarriorSpellCaster : BasicCharacterSpellCaster
 * Date:  1/21/2017
 * Description: Spell caster for ZombieWarrior
 *      
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Channelled spin spell. While casting, the warrior turns in place, drifts toward its move
/// destination, and damages what overlaps the spell radius once per full turn. When it ends, he
/// faces a target, plays a long hit animation and shows the giddy effect.
/// </summary>
public class ZombieWarriorSpellCaster : BasicCharacterSpellCaster, ICharm
{
    public float maxMoveSpeed = 2.0f;
    public GameObject fx_eliteEye;
    public GameObject fx_props_hitByWirlwind;
    public GameObject protectMask;
    public GameObject particleGiddy;

    public float rotSpeed;
    public float damageMultiplier;
    public float closeSpellDuration;
    public float moveSpeedMultiplier;

    [Header("SFX")]
    public AudioSource m_Audio;
    public AudioSource s_Audio;
    public AudioClip sfx_spinning;
    public AudioClip sfx_giddy;

    private GameObject protectMaskGO;
    private GameObject shieldAura;
    private GameObject particleGiddyGO;
    private ZombieLogic zombieLogic;
    private Transform head;
    private NormalBounceLogic normalBounceLogic;
    private Rigidbody m_rigidbody;
    private EffectableObjectColorMod colorMod;
    private Collider[] inRange;
    private float spellTimer;      // The timer of channelling spell
    private float secPerDamage;    // The amount of time elapse per 360 degree rotation
    private float damageTimer;     // Corresponds to amounf of round passed
    private int numInRange;        // The number of zombies in range

    private IHealth health;
    private IMovable movable;
    private IPathMovable pathMovable;
    private IAttackable attackable;
    private IEnragable enragble;
    private IEvolvable evolvable;

    protected override void Awake()
    {
        base.Awake();
        normalBounceLogic = GetComponent<NormalBounceLogic>();
        attackable = GetComponent<IAttackable>();
        m_rigidbody = GetComponent<Rigidbody>();
        zombieLogic = GetComponent<ZombieLogic>();
        health = GetComponent<IHealth>();
        movable = GetComponent<IMovable>();
        pathMovable = GetComponent<IPathMovable>();
        enragble = GetComponent<IEnragable>();
        evolvable = GetComponent<IEvolvable>();
        head = GetComponent<GenericCharacterBody>().headTop;

        // OverlapSphereNonAlloc fills at most this many colliders, so only 5 targets are hit per
        // damage tick.
        inRange = new Collider[5];
        colorMod = new EffectableObjectColorMod("BloodLust", false, Color.white, true, new Color(0.46f, 0.09f, 0.09f));
        // Seconds per full turn. For example, rotSpeed 720 deg/s gives 0.5 s between damage ticks.
        // rotSpeed must be set before Awake, and a zero rotSpeed gives an infinite interval.
        secPerDamage = 360 / rotSpeed;
        // The first damage tick waits one full turn after Awake.
        damageTimer = secPerDamage;
    }

    // hide the giddy particles if they already exist
    private void OnEnable()
    {
        if (particleGiddyGO != null)
        {
            particleGiddyGO.SetActive(false);
        }
    }

    // called when disabled
    private void OnDisable()
    {
        // Reset here so a re-enabled warrior starts with no timer left and can be hit by the ball
        // again.
        Destroy(protectMaskGO);
        normalBounceLogic.canHitByBall = true;
        spellTimer = 0;
    }

    private void Update()
    {
        //Check if the warrior is dizzy/fainted if so interupt the spell
        if (IsInterrupted)
        {
            // Ending through FinishCastSpell restores physics, immunity, colour and animation
            // instead of leaving them in the spell state.
            if (isCastingSpell)
            {
                FinishCastSpell();
            }
            return;
        }

        if (CanCastSpell(0))
        {
            StartCastSpell(0);
        }

        if (isCastingSpell)
        {
            // Simulate rotation effect
            transform.Rotate(Vector3.up, rotSpeed * Time.deltaTime);

            if (movable.HasDestination)
            {
                // Movement actions
                var dir = movable.CurrentDestination - transform.position;
                // Flatten the direction so the spin only moves along the ground plane. Normalising
                // afterwards keeps speed set by the Min below, not by distance.
                dir.y = 0;

                //limit the move speed to maxMoveSpped
                m_rigidbody.MovePosition(transform.position +
                    Mathf.Min(moveSpeedMultiplier * movable.CurrentMovementSpeed, maxMoveSpeed) * dir.normalized * Time.deltaTime);

                // The mask only follows while moving. Without a destination it stays where it was
                // created.
                if (protectMaskGO != null)
                {
                    protectMaskGO.transform.position = transform.position;
                }
            }

            // Burning aura's effect
            shieldAura.transform.position =
                transform.position + transform.TransformDirection(1.5f * Vector3.forward) + Vector3.up;


            // Damage zombies in range
            if (damageTimer < 0)
            {
                //asume all damage is dealt once per a 360 degree rotation

                numInRange = Physics.OverlapSphereNonAlloc(transform.position, spellRadius, inRange, (int)effectableLayer);

                for (int i = 0; i < numInRange; i++)
                {

                    // Effect' pooling
                    // Create the fake particle effect for individual target being damaged
                    // Hack : instead of using Target's position, a small fraction of it is used to simulate the angular movement
                    
                    BattleController.Instance.gameObjectPool.Spawn(fx_props_hitByWirlwind,
                        inRange[i].ClosestPointOnBounds(transform.position) + new Vector3(Random.Range(0, 0.2f), 0, 0), Quaternion.identity);

                    // If target's tag == "Ship" = The collider collided is the ship, then set the target = player instead of the ship
                    if (inRange[i].gameObject.tag == "Ship") 
                    {
                        // The first zombie remove that target to be player
                        inRange[i] = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<Collider>();
                        spellTimer = Mathf.Min(spellTimer, closeSpellDuration);

                    }

                    //Apply damage to each target that is now revealed
                    ExecuteEvents.Execute<IOnAppyDamage>(inRange[i].gameObject, null,
                        (x, y) => x.OnApplyDamage(DamageCalculator.Calculate(characterRef.GetClassInstance(), null, damageMultiplier, gameObject), true));
                }
                // Reset only after all targets were processed, so each target takes at most one
                // hit per turn.
                damageTimer = secPerDamage;
            }

            // Keep reducing the damage timer each frame
            damageTimer -= Time.deltaTime;

            // Evolving actions

            // At max tier with rage level 2 or more, the spell timer runs 10% slower so the spell lasts longer
            if (evolvable.Tier == evolvable.MaxTier && enragble.CurrentRageLevel >= 2)
            {
                // Example: a 5 s duration lasts about 5.56 s (5 / 0.9).
                spellTimer -= Time.deltaTime * 0.9f;
            }
            else
            {
                // For other tier / rage level = the spell ends at normal speed
                spellTimer -= Time.deltaTime;
            }

            // End the spell?
            if (spellTimer <= 0)
            {
                FinishCastSpell();
            }
        }

        //Maintain the particleEffect of head's dizziness
        if (particleGiddyGO != null && particleGiddyGO.activeInHierarchy)
        {
            // Re-placed every frame so the effect sits just above the head as the body animates.
            particleGiddyGO.transform.position = GetComponent<GenericCharacterBody>().headCenter.position + Vector3.up;
        }
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);
        // In adventure and weekly modes, the reaching distance is set to 0.2f
        // so the character gets very close to the intended destination
        if (active)
        {
            if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure ||
            SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
            {
                GetComponent<BasicCharacterMove>().reachDestinationDistance = 0.2f;
            }
        }
    }

    // Cast the spell at tier 2 or higher once the character has taken damage
    public override bool CanCastSpell(int spellID)
    {
        //to locate the target, under attack and not in path movement
        if (InCoolDown || isCastingSpell || attackable.AttackTarget == null)
        {
            return false;
        }
        if (pathMovable.CurrentPath != null)
        {
            return false;
        }
        // Only tier 2 or higher, and only once HP is below max. An undamaged warrior never spins.
        if (zombieLogic.Tier >= 2 && health.CurrentHP < health.MaxHP)
        {
            return true;
        }
        return false;
    }

    public override void StartCastSpell(int spellID = 0)
    {
        if (!isCastingSpell)
        {
            isCastingSpell = true;
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null,
                      (x, y) => x.OnAnimSpell(spellID));

            lastCastSpellTIme = Time.time;

            gameObject.GetComponent<IAttackable>().IsAttackable = false;
            gameObject.GetComponent<IMovable>().IsMovable = false;

            // Make the character immuned to physical attack
            ExecuteEvents.Execute<IEffectImmune>(gameObject, null,
                (x, y) => x.AddImmunedEffectGenere(BattleEffectGenre.physics));
            ExecuteSkill();
        }
    }
    public override void ExecuteSkill()
    {
        // Drop to ground height and clear X/Z tilt so the spin around Vector3.up stays level. The
        // rigidbody constraints below then hold it level.
        Vector3 pos = transform.position;
        pos.y = 0;
        transform.position = pos;

        Vector3 rot = transform.rotation.eulerAngles;
        rot.x = rot.z = 0;
        transform.rotation = Quaternion.Euler(rot);

        spellTimer = spellDuration;

        // create protection circle
        if (protectMaskGO == null)
        {
            // Destroyed in FinishCastSpell, so a new mask is created on each cast.
            protectMaskGO = Instantiate(protectMask);
            protectMaskGO.transform.position = transform.position;
        }

        // Turn off the head particle effect if obtained
        if (particleGiddyGO != null)
        {
            particleGiddyGO.SetActive(false);
        }

        // Audio
        AudioManager.PlayAudio(s_Audio, sfx_spinning, true);

        // Movement Logics
        m_rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        normalBounceLogic.canHitByBall = false;

        // ColorChange
        ExecuteEvents.Execute<IEquipmentOwner>(gameObject, null,
            (x, y) => x.EquipAll());

        ExecuteEvents.Execute<IChangeColorMod>(gameObject, null,
            (x, y) => x.PushColorChange(colorMod));

        ExecuteEvents.Execute<IFaintable>(gameObject, null,
           (x, y) => x.MyHitDegree = HitDegree.super);

        ExecuteEvents.Execute<IFlipperHittable>(gameObject, null,
           (x, y) => x.ToggleIgnoreFlipperHit(true));

        if (shieldAura == null)
        {
            shieldAura = BattleController.Instance.gameObjectPool.Spawn(
                fx_eliteEye,
                transform.position + transform.TransformDirection(1.5f * Vector3.forward) + Vector3.up,
                Quaternion.identity);
        }
    }

    // After the spell ends
    public override void FinishCastSpell()
    {
        // Audio control
        AudioManager.Stop(s_Audio);
        AudioManager.PlayAudio(m_Audio, sfx_giddy);

        if (isCastingSpell)
        {
            isCastingSpell = false;

            // Determine the hit direction of the attacker
            Transform tfAim = BattleController.Instance.ShipStim.transform;
            if (attackable.AttackTarget != null)
            {
                tfAim = attackable.AttackTarget.transform;
            }
            // Facing the target before the long hit animation makes the dizzy recoil point away
            // from it.
            transform.LookAt(tfAim, Vector3.up);

            // Movement
            BattleController.Instance.gameObjectPool.AddObjectToPool(shieldAura);
            shieldAura = null;
            Destroy(protectMaskGO);
            normalBounceLogic.canHitByBall = true;
            spellTimer = 0;

            // Turn various physics back
            ExecuteEvents.Execute<CharacterPhysics>(gameObject, null,
                (x, y) => x.ConstraintRigidbody());

            ExecuteEvents.Execute<IEquipmentOwner>(gameObject, null,
                (x, y) => x.UnequipAll());

            ExecuteEvents.Execute<IChangeColorMod>(gameObject, null,
                (x, y) => x.RemoveColorChange(colorMod.name));

            ExecuteEvents.Execute<IEffectImmune>(gameObject, null,
                (x, y) => x.RemoveImmunedEffectGenere(BattleEffectGenre.physics));


            ExecuteEvents.Execute<CharacterAnim>(gameObject, null,
              (x, y) => x.OnAnimIdle(IdleAnimWay.normal));

            ExecuteEvents.Execute<CharacterAnim>(gameObject, null,
              (x, y) => x.OnAnimHit(HitAnimWay.longer));

            ExecuteEvents.Execute<IFaintable>(gameObject, null,
              (x, y) => x.MyHitDegree = HitDegree.mid);

            ExecuteEvents.Execute<IFlipperHittable>(gameObject, null,
              (x, y) => x.ToggleIgnoreFlipperHit(false));

            // Accumulative effect - head particle effect control
            // Regenerate the particle effect on head's warrior
            if (particleGiddyGO == null)
            {
                // With SetParent(..., false) this position becomes a local offset, so the effect
                // sits above the warrior at 1.3 × his height scale.
                particleGiddyGO = Instantiate(particleGiddy, transform.localScale.y * 1.3f * Vector3.up, Quaternion.identity);
                particleGiddyGO.transform.SetParent(transform, false);
            }
            else
            {
                particleGiddyGO.SetActive(true);
            }
        }
    }
    
    // Regulate the collider condition
    void ICharm.OnCharmStart()
    {
        // While charmed, the spin damages enemies instead of characters and block zombies.
        // OnCharmFinished reverses this and always ends with the enemy layer cleared.
        effectableLayer = effectableLayer | GlobalSettings.enemyLayer;
        effectableLayer = effectableLayer & ~GlobalSettings.blockZombieLayer;
        effectableLayer = effectableLayer & ~GlobalSettings.characterLayer;
    }

    void ICharm.OnCharmFinished()
    {
        effectableLayer = effectableLayer | GlobalSettings.characterLayer;
        effectableLayer = effectableLayer | GlobalSettings.blockZombieLayer;
        effectableLayer = effectableLayer & ~GlobalSettings.enemyLayer;
    }
}
