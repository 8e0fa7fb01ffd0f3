/*
 * Runs a summoner enemy's spell loop. Update starts a cast whenever none is running and the
 * cooldown has passed. The cast coroutine turns toward the attack target and plays the spell
 * animation, and ExecuteSkill then spawns pooled bombs in the current formation. Each spawned bomb
 * is activated, aimed at the summoner's target or the ship, and recorded in summonedBombs so that
 * OnDeath can set them all off. At tier 2 and above, each cast also mounts bombs on nearby melee
 * allies and spawns more bombs. FinishCastSpell ends a cast by stopping every coroutine on this
 * component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ZombieSummonerSpellCaster : BasicCharacterSpellCaster, IDeath
{
    /// <summary>
    /// Spawn layout chosen in ExecuteSkill: oneLine drops bombs one at a time at a single point
    /// ahead, circle rings them around the summoner, and pour scatters them just in front and
    /// pushes them away.
    /// </summary>
    public enum ZombieFormation
    {
        oneLine,
        circle,
        pour,
    }

    [HideInInspector]
    public ZombieFormation zombieFormation = ZombieFormation.pour;

    public GameObject bombPrefab;
    public GameObject hatPrefab;
    public SkinnedMeshRenderer internalBombMesh;
    /// <summary>
    /// Used as the absolute world y, not an offset: oneLine uses it as is, pour uses 0.4 of it
    /// scaled by localScale.y, and circle ignores it and uses 2.
    /// </summary>
    public float summonZombieHeight = 3f;
    /// <summary>
    /// Scaled by localScale.y; it is the distance ahead for oneLine and the ring radius for circle.
    /// </summary>
    public float summonZombieRadius;
    [HideInInspector]
    public int summonZombieNum;
    [HideInInspector]
    public bool isFormationRandom;
    /// <summary>
    /// Only oneLine waits this long between bombs.
    /// </summary>
    public float intervalBetweenZombieWithinOneWave;
    public float speedModValueOnOccupiedZombie = 0.7f;
    /// <summary>
    /// Applied when the tier is 2 or more; the product is truncated to an int.
    /// </summary>
    public float eliteZombieBombNumMulitplier = 1.5f;

    /// <summary>
    /// Non-allocating overlap buffer, so InstallBomb examines at most heapSize (15) colliders per
    /// cast and drops any beyond that.
    /// </summary>
    private Collider[] inRange;
    private int heapSize = 15;
    private GameObject bombGO;
    private IEvolvable evolvable;
    private IMovable movable;
    private IAttackable attackable;
    /// <summary>
    /// Grows with every activated bomb; inactive entries are dropped in Update and the rest are
    /// emptied in OnDeath.
    /// </summary>
    private List<GameObject> summonedBombs;
    /// <summary>
    /// Each of these two modifier instances is built once and added to every affected target.
    /// </summary>
    private AttributeModifier speedModOnOccupiedZombie;
    private AttributeModifier atkModOnOccupyingBomb;
    /// <summary>
    /// Pool key, taken from bombPrefab's ZombieLogic in Awake.
    /// </summary>
    private string summonZombieName;

    #region SFX

    [Header("SFX")]
    public AudioClip sfx_applyBomb;
    public AudioClip sfx_throw;
    public AudioClip sfx_jump;
    public AudioClip sfx_laugh;

    protected AudioSource m_Audio;
    #endregion

    /// <summary>
    /// Turns a freshly pooled bomb on, passes it this summoner's target, and tracks it so that
    /// OnDeath can detonate it later.
    /// </summary>
    public void ActivateZombie(ZombieLogic zombie)
    {
        if (zombie == null)
        {
            return;
        }

        // Activate zombie physics and mesh
        ExecuteEvents.Execute<IActive>(
            target: zombie.gameObject,
            eventData: null,
            functor: (x, y) => x.SetActive(true));

        // Falls back to the battle's ShipStim when the summoner has no attack target.
        GameObject target = GetComponent<IAttackable>().AttackTarget;
        if (target == null)
        {
            target = SingleInstance<BattleController>.Instance.ShipStim;
        }
        // set attack target
        ExecuteEvents.Execute<IAttackable>(
            target: zombie.gameObject,
            eventData: null,
            functor: (x, y) => x.SetAttackTarget(target));

        summonedBombs.Add(zombie.gameObject);
    }
    private void SpawnZombiePour()
    {
        if (bombPrefab != null && summonZombieNum != 0)
        {
            // Elite trace: a tier 2 summoner with summonZombieNum 5 gets (int)(5 * 1.5) = 7 bombs.
            int num = (int)(summonZombieNum * (evolvable.Tier < 2 ? 1 : eliteZombieBombNumMulitplier));
            for (int i = 0; i < num; i++)
            {
                Vector3 pos = CalculateSummonZombiePositionPour(0.1f);
                // Positions outside the stage's main zone are skipped without a retry, so fewer
                // than num bombs may appear.
                if (!Rect2D.ContainsPosition(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, pos))
                {
                    continue;
                }
                // Any collider within 0.1 units ahead of the spot also skips that bomb.
                if (Physics.Linecast(pos, pos + Vector3.forward * 0.1f))
                {
                    continue;
                }
                // Load zombie
                GameObject summonZombieInstance = Singleton<ZombiePool>.Instance
                    .Spawn(summonZombieName, pos, Quaternion.LookRotation(SingleInstance<BattleController>.Instance.ShipStim.transform.position - transform.position, Vector3.up),
                    transform.parent, 1, evolvable.Tier, characterRef.GetClassInstance().Element);

                // The pool can return null, in which case that bomb is silently missing.
                if (summonZombieInstance != null)
                {
                    ZombieLogic thisZombie = summonZombieInstance.GetComponent<ZombieLogic>();

                    ActivateZombie(thisZombie);
                    // Pushes the bomb forward and up in world space, regardless of which way the
                    // summoner faces.
                    thisZombie.GetComponent<Rigidbody>().AddForce((Vector3.forward + Vector3.up) * 100, ForceMode.Acceleration);
                    // Hides the summoner's own bomb mesh; FinishCastSpell shows it again.
                    internalBombMesh.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Every bomb lands on the same point, one per interval, with no zone or linecast check. The
    /// wave lasts about num * interval seconds, and FinishCastSpell's StopAllCoroutines cuts it
    /// short.
    /// </summary>
    IEnumerator SpawnZombieOneLine()
    {
        if (bombPrefab != null)
        {
            Vector3 summonPosition = CalculateSummonZombiePositionOneLine(0);
            // A single WaitForSeconds instance is reused for every bomb in the wave.
            WaitForSeconds waitForNextZombie = new WaitForSeconds(intervalBetweenZombieWithinOneWave);

            int num = (int)(summonZombieNum * (evolvable.Tier < 2 ? 1 : eliteZombieBombNumMulitplier));
            for (int i = 0; i < num; i++)
            {
                GameObject summonZombieInstance = Singleton<ZombiePool>.Instance
                    .Spawn(summonZombieName, summonPosition, Quaternion.LookRotation(SingleInstance<BattleController>.Instance.ShipStim.transform.position - transform.position, Vector3.up),
                    transform.parent, 1, evolvable.Tier, characterRef.GetClassInstance().Element);

                if (summonZombieInstance != null)
                {
                    ZombieLogic thisZombie = summonZombieInstance.GetComponent<ZombieLogic>();

                    ActivateZombie(thisZombie);
                }
                yield return waitForNextZombie;
            }
        }
    }

    private void SpawnZombieCircle()
    {
        if (bombPrefab != null && summonZombieNum != 0)
        {
            int num = (int)(summonZombieNum * (evolvable.Tier < 2 ? 1 : eliteZombieBombNumMulitplier));
            for (int i = 0; i < num; i++)
            {
                // The position index is i, spaced over all num bombs so the ring stays even.
                Vector3 pos = CalculateSummonZombiePositionCircle(i);
                if (!Rect2D.ContainsPosition(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, pos))
                {
                    continue;
                }
                if (Physics.Linecast(pos, pos + Vector3.forward * 0.1f))
                {
                    continue;
                }

                // Load zombie
                GameObject summonZombieInstance = Singleton<ZombiePool>.Instance.Spawn(summonZombieName,
                                                      pos, Quaternion.LookRotation(SingleInstance<BattleController>.Instance.ShipStim.transform.position - transform.position, Vector3.up), transform.parent, 1, evolvable.Tier, characterRef.GetClassInstance().Element);

                if (summonZombieInstance != null)
                {
                    ZombieLogic thisZombie = summonZombieInstance.GetComponent<ZombieLogic>();

                    ActivateZombie(thisZombie);
                }
            }
        }
    }

    private Vector3 CalculateSummonZombiePositionPour(float offsetMultiplier)
    {
        // The spot sits half the summoner's x scale in front of it.
        Vector3 pos = transform.position + transform.forward * transform.localScale.x * (0.5f);
        pos.y = summonZombieHeight * 0.4f * transform.localScale.y;
        // Jitters the spot by up to 0.1 in any direction when called with 0.1.
        return pos + UnityEngine.Random.onUnitSphere * offsetMultiplier;
    }

    private Vector3 CalculateSummonZombiePositionOneLine(int id)
    {
        Vector3 pos = transform.position + transform.forward * summonZombieRadius * transform.localScale.y;
        pos.y = summonZombieHeight;
        return pos;
    }

    private Vector3 CalculateSummonZombiePositionCircle(int id)
    {
        // The angle uses integer math over the wave's bomb count: with 3 bombs, ids 0, 1 and 2
        // give 0, 120 and 240 degrees. The caller guards against summonZombieNum being 0.
        int num = (int)(summonZombieNum * (evolvable.Tier < 2 ? 1 : eliteZombieBombNumMulitplier));
        Vector3 pos = transform.position + Quaternion.AngleAxis(360 * id / num, transform.up) * Vector3.forward * summonZombieRadius * transform.localScale.y;
        pos.y = 2f;
        return pos;
    }

    private bool IsSummonPositionEmpty(Vector3 pos, float radius, LayerMask layer)
    {
        return true;
    }


    protected override void Awake()
    {
        base.Awake();
        m_Audio = GetComponent<AudioSource>();

        summonedBombs = new List<GameObject>();

        movable = GetComponent<IMovable>();
        attackable = GetComponent<IAttackable>();
        evolvable = GetComponent<IEvolvable>();
        inRange = new Collider[heapSize];
        if (bombPrefab != null)
        {
            // Without bombPrefab the name stays null, and both formation spawners that check
            // bombPrefab do nothing.
            summonZombieName = bombPrefab.GetComponent<ZombieLogic>().zombieName;
        }

        speedModOnOccupiedZombie = new AttributeModifier(
            speedModValueOnOccupiedZombie, AttributeModifierAlgorithmType.LinearMultiplication);
        atkModOnOccupyingBomb = new AttributeModifier(2f, AttributeModifierAlgorithmType.LinearMultiplication);
    }

    public void OnEnable()
    {
        // Relies on evolvable, which Awake cached before OnEnable runs; tiers below 2 leave
        // summonZombieNum unchanged.
        if (evolvable.Tier >= 2)
        {
            summonZombieNum = 5;
        }
    }

    void Update()
    {
        summonedBombs.RemoveAll(b => b == null || !b.activeSelf);

        // While interrupted, any running cast is ended and no new cast can start.
        if (IsInterrupted)
        {
            if (isCastingSpell)
            {
                FinishCastSpell();
            }
            return;
        }

        if (CanCastSpell(0))
        {
            StartCastSpell();
        }
    }

    /// <summary>
    /// spellID is ignored; only the casting flag and the cooldown matter.
    /// </summary>
    public override bool CanCastSpell(int spellID)
    {
        return !isCastingSpell &&
                    !InCoolDown;
    }

    public override void StartCastSpell(int spellID = 0)
    {
        if (!isCastingSpell)
        {
            StartCoroutine(CastSpellCoroutine());
        }
    }

    IEnumerator CastSpellCoroutine()
    {
        // Marks the cast start, which drives both the cooldown and the 6-second cap below.
        lastCastSpellTIme = Time.time;

        isCastingSpell = true;
        // Delay facing to attack target?
        if (attackable.AttackTarget != null)
        {
            // Calls RotateTo every frame until it returns true; the spell animation waits for it.
            yield return new WaitUntil(() => attackable.AttackTarget == null || movable.RotateTo(attackable.AttackTarget.transform.position));
        }

        // Play animation
        ExecuteEvents.Execute<CharacterAnim>(
            target: gameObject,
            eventData: null,
            functor: (x, y) => x.OnAnimSpell());

        // The cast closes when something else clears isCastingSpell or 6 seconds after it began,
        // so a cast never blocks Update for longer than that.
        yield return new WaitUntil(() => !isCastingSpell || Time.time - lastCastSpellTIme > 6);
        FinishCastSpell();
        isCastingSpell = false;
    }

    public void InstallBomb()
    {
        // Only colliders on effectableLayer within spellRadius are considered.
        int count = Physics.OverlapSphereNonAlloc(transform.position, spellRadius, inRange, effectableLayer);

        if (count <= 0)
        {
            return;
        }
        else
        {
            // The sound plays whenever any collider is found, even if none passes the filters
            // below.
            AudioManager.PlayAudio(m_Audio, sfx_applyBomb);
            DamagableLogic targetHealth;
            GameObject watermelonHatGO;
            for (int i = 0; i < count; i++)
            {
                Collider collider = inRange[i];
                if (collider == null)
                {
                    continue;
                }
                // A target must be a living melee zombie other than this summoner.
                if (collider.gameObject.GetComponent<ZombieLogic>() == null)
                {
                    continue;
                }
                if (collider.gameObject.GetComponent<IHealth>().IsDead)
                {
                    continue;
                }
                if (collider.gameObject == gameObject)
                {
                    continue;
                }
                if (collider.gameObject.GetComponent<BasicCharacterMeleeAttack>() == null)
                {
                    continue;
                }

                GenericCharacterBody zombieBody = collider.GetComponent<GenericCharacterBody>();

                if (zombieBody != null)
                {
                    // The body's hat transform is the mount point; bodies without one are skipped.
                    if (zombieBody.hat != null)
                    {
                        EffectableObject effectableObject = collider.GetComponent<EffectableObject> ();
                        if (effectableObject != null && effectableObject.IgnoreToZombieEffect) {
                            continue;
                        }
                        // A hat that already has children means the target is already carrying
                        // something, so it gets no second bomb.
                        if (zombieBody.hat.childCount > 0) {
                            continue;
                        }
                        targetHealth = collider.GetComponent<DamagableLogic>();
                        if (targetHealth == null)
                        {
                            continue;
                        }
                        // Parenting the bomb to the hat makes it move with its carrier.
                        bombGO = Singleton<ZombiePool>.Instance.Spawn(summonZombieName,
                                                                      collider.transform.position, Quaternion.identity, collider.gameObject.GetComponent<GenericCharacterBody>().hat, 1,
                                                                      evolvable.Tier, characterRef.GetClassInstance().Element);
                        if (bombGO == null)
                        {
                            continue;
                        }

                        // Mount a watermelonHat on target
                        //Spawn a new hat instance
                        watermelonHatGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hatPrefab,
                                                                                                         zombieBody.hat.position, hatPrefab.transform.rotation, zombieBody.hat);

                        watermelonHatGO.GetComponent<WatermelonHat>().InstallBomb(collider.gameObject, bombGO, targetHealth, zombieBody.hat);

                        // The bomb's ATK is multiplied by 2, and the carrier's move speed is
                        // multiplied by speedModValueOnOccupiedZombie (0.7 by default).
                        bombGO.GetComponent<ZombieLogic>().ZombieInstance.GetAttribute(AttributeType.ATK).AddModifier(atkModOnOccupyingBomb);
                        collider.gameObject.GetComponent<ZombieLogic>().ZombieInstance.GetAttribute(AttributeType.MOVE_SPD).AddModifier
                            (speedModOnOccupiedZombie);
                    }
                }
            }
        }
    }

    public override void ExecuteSkill()
    {
        // Does nothing while the caster is not activated.
        if (!isActivated)
        {
            return;
        }

        if(evolvable.Tier >= 2)
        {
            InstallBomb();
        }

        if (isFormationRandom)
        {
            // The int Range excludes its maximum, so this picks 0, 1 or 2 with equal odds.
            zombieFormation = (ZombieFormation)UnityEngine.Random.Range(0, System.Enum.GetNames(typeof(ZombieFormation)).Length);
        }

        throwSFX();

        switch (zombieFormation)
        {
            case ZombieFormation.oneLine:
                StartCoroutine(SpawnZombieOneLine());
                break;
            case ZombieFormation.circle:
                SpawnZombieCircle();
                break;
            case ZombieFormation.pour:
                SpawnZombiePour();
                break;
        }

        // Drops the summoner's current move destination after each cast.
        ExecuteEvents.Execute<IMovable>(
            target: gameObject,
            eventData: null,
            functor: (x, y) => x.ClearDestination());
    }

    public override void FinishCastSpell()
    {
        // Acts only during a cast. Stopping all coroutines ends the cast coroutine and any oneLine
        // wave still spawning.
        if (isCastingSpell)
        {
            base.FinishCastSpell();
            StopAllCoroutines();
            internalBombMesh.enabled = true;
        }
    }

    public void throwSFX()
    {
        AudioManager.PlayAudio(m_Audio, sfx_throw);
    }

    public void laughSFX()
    {
        AudioManager.PlayAudio(m_Audio, sfx_laugh);
    }
    public void jumpSFX()
    {
        AudioManager.PlayAudio(m_Audio, sfx_jump);
    }

    /// <summary>
    /// Only bombs added through ActivateZombie are detonated here; bombs mounted by InstallBomb
    /// never enter summonedBombs.
    /// </summary>
    public void OnDeath(int deadWay = 0, bool random = true)
    {
        // Clear bombs summoned by this summoner
        for (int i = 0; i < summonedBombs.Count; i++)
        {
            GameObject bomb = summonedBombs[i];
            // Skips entries that were destroyed or have gone inactive.
            if (bomb != null && bomb.activeSelf)
            {
                ExecuteEvents.Execute<IDeath>(
                    target: bomb,
                    eventData: null,
                    functor: (x, y) => x.OnDeath(0, true));
            }
        }
        summonedBombs.Clear();
    }

    public void OnDisappear()
    {
    }
}
