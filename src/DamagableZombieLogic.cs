/*
 * Runs a zombie's side of battle: taking damage, dying, enraging, timed invulnerability and its
 * floating HP bar. OnApplyDamage is the core path. It reshapes the incoming CalculatedDamageData
 * through counter, back-hit, last-zombie crit, global multiplier, element resistance, health-lock
 * and low-health steps. It then shows the number, lets a shield and static callbacks see it, and
 * subtracts hit points, which can lead to death and enrage. SetActive and OnDisable set up and
 * reset the per-spawn state (rage, shield, invulnerability, pooled HP bar), so a pooled object
 * starts clean each time. Update counts the invulnerability timer down, and a coroutine pulses its
 * colour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(InfoQueue))]
public class DamagableZombieLogic : DamagableLogic, IFlipperHittable, IAttributeContainerReference<Character>, IInvulnerable, IEnragable, IShieldOwner
{
    /// <summary>
    /// Signature shared by the two static events and the callback list. It receives the zombie and
    /// the damage data as it stands at that point of OnApplyDamage.
    /// </summary>
    public delegate void OnZombieDamagedDelegate(DamagableZombieLogic zombie, CalculatedDamageData damageData);

    /// <summary>
    /// Raised before hit points change, and only for non-silent damage. Being static, one
    /// subscription hears every zombie.
    /// </summary>
    public static event OnZombieDamagedDelegate BeforeZombieDamaged;
    public static event OnZombieDamagedDelegate OnZombieDamaged;
    /// <summary>
    /// Invoked in index order right after BeforeZombieDamaged, under the same non-silent rule. It
    /// is static, so entries outlive any single zombie.
    /// </summary>
    public static List<OnZombieDamagedDelegate> beforeZombieDamagedCallbackList = new List<OnZombieDamagedDelegate>();

    private const float damaged_TintChangeTime = 0.05f;
    /// <summary>
    /// Tint pushed for 0.05 seconds when a ball hits. It is static, so Awake builds it once, while
    /// its name is null or empty, and every instance then shares it.
    /// </summary>
    private static EffectableObjectColorMod damaged_TintChangeMod;

    protected Zombie character;
    protected IEvolvable evolable;
    protected IAttackable attackable;
    protected InfoQueue infoQueue;
    protected CanvasGroup ui_hpBar_canvasGroup = null;
    protected UIZombieHpBar ui_zombie_hpBar = null;
    protected ElementOwner elementOwner;
    protected static string ui_label_crit = "Crit!";
    protected static string ui_label_bullseye = "Bullseye!";
    protected static string ui_label_counter = "Counter!";
    protected const string ui_label_format = "{0} {1}";
    protected StringBuilder ui_stringBuilder;
    protected BattleInfo ui_battleInfo_crit;
    protected BattleInfo ui_battleInfo_bullseye;
    protected BattleInfo ui_battleInfo_counter;
    /// <summary>
    /// Layer mask formed in Awake by OR-ing the ball and particle layers. A damage source on either
    /// layer can count as a counter hit.
    /// </summary>
    protected int counterAttackLayer;
    public bool forceDisableColliderOnDeath = false;
    [Range(0, 1)]
    public float sfx_damaged_rate = 0.3f;
    public float sfx_damaged_threshold = 15;

    // Others 
    [Header("Others")]
    public float showHPBarDuration = 1f;
    /// <summary>
    /// Countdown for the once-per-second out-of-bounds check in FixedUpdate.
    /// </summary>
    private float checkPositionWithinBorder_timer = 1f;

    //Enrage
    [Header("Enrage")]
    public float[] enrageThreshold;
    protected int currentRageLevel;
    public GameObject fx_rage_prefab;

    [Header("Hit Recovery")]
    protected IFaintable faintable;

    [Header("SFX")]
    public AudioClip[] sfx_flipperHit;
    public AudioClip[] sfx_damaged;
    public AudioClip[] sfx_critReceived;
    public AudioClip[] sfx_countered;
    public bool weakOnBack = false;

    /// <summary>
    /// Time.time of the last ShowHpBar. Update compares it to showHPBarDuration to auto-hide the
    /// bar.
    /// </summary>
    protected float lastShowHpBarTime;

    /// <summary>
    /// Seconds of invulnerability left. Update lowers it, and EnterInvulnerable only ever raises
    /// it.
    /// </summary>
    protected float invulnerableTimer;

    private EffectableObjectColorMod invulnerable_colorMod;

    protected bool isDeathDelayed = false;

#region CoreChange
    private IChangeColorMod changeColorMod;
    private WaitForSeconds waitForDamageTintChange;
    private IShield m_shield;

    /// <summary>
    /// Counts flipper hits on this zombie. OnDisable resets it to zero.
    /// </summary>
    private int flipperHitAmount = 0;
    private Coroutine regenerateCoroutine;

    #region parent override start

    public IShield Shield
    {
        get { return m_shield; }
        // Going through this setter also refreshes the bar. Clearing the shield hides the special
        // (stack) bar before ShowHpBar runs.
        set
        {
            m_shield = value;
            if (m_shield == null && ui_zombie_hpBar != null)
                ui_zombie_hpBar.ShowSpecialBar(false);

            ShowHpBar();
        }
    }


    #endregion parent override end
    #region monobehavior start

    /// <summary>
    /// Resets per-spawn state so a pooled zombie comes back undamaged by its last life. The HP bar
    /// returns to the pool only if it is still active in the hierarchy.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        if (ui_zombie_hpBar != null && ui_zombie_hpBar.gameObject != null)
        {
            if (ui_zombie_hpBar.gameObject.activeInHierarchy)
            {
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(ui_zombie_hpBar.gameObject);
            }
            ui_hpBar_canvasGroup = null;
            ui_zombie_hpBar = null;
        }
        isDamagable = true;
        isInvulnerable = false;
        ignoreFlipperHit = false;
        isDeathDelayed = false;
        // Set through the property on purpose. Because the bar references were nulled just above,
        // the setter's HP-bar work returns early.
        Shield = null;
        currentRageLevel = 0;
        flipperHitAmount = 0;
    }
    /// <summary>
    /// Caches sibling components, localises the shared combat labels and builds the colour mods.
    /// Nothing here depends on the zombie having been activated.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        attackable = GetComponent<IAttackable>();
        doCountCombo = true;
        infoQueue = GetComponentInChildren<InfoQueue>();
        elementOwner = GetComponent<ElementOwner>();
        evolable = GetComponent<IEvolvable>();
        faintable = GetComponent<IFaintable>();
        changeColorMod = GetComponent<IChangeColorMod>();
        
        ui_stringBuilder = new StringBuilder(20);
        // Bitwise OR, so HasLayer(counterAttackLayer) is true for a source on either layer.
        counterAttackLayer = GlobalSettings.ballLayer | GlobalSettings.particleLayer;

        if (headTransform == null)
        {
            var body = GetComponent<GenericCharacterBody>();
            if (body != null)
            {
                headTransform = body.headTop;
            }
        }

        // The labels are static, so the last Awake to run sets them for every zombie. The fallback
        // English text is used if the text database lookup throws.
        try
        {
            ui_label_counter = Singleton<TextDatabase>.Instance.uielementData.counter;
            ui_label_crit = Singleton<TextDatabase>.Instance.uielementData.crit;
            ui_label_bullseye = Singleton<TextDatabase>.Instance.uielementData.bullseye;
        }
        catch
        {
            ui_label_counter = "Counter!";
            ui_label_crit = "Crit!";
            ui_label_bullseye = "Bullseye!";
        }

        if (string.IsNullOrEmpty(damaged_TintChangeMod.name))
        {
            damaged_TintChangeMod = new EffectableObjectColorMod("z_damaged", false, Color.white, true, Color.white);
            damaged_TintChangeMod.priority = 10;
        }

        waitForDamageTintChange = new WaitForSeconds(damaged_TintChangeTime);
        invulnerable_colorMod = new EffectableObjectColorMod
        {
            name = "invulnerable_colorMod",
            changeMain = false,
            changeAdditive = true,
            rim = new RimProperty(true, new Color(1f, 0.8f, 0.1f), 3)
        };
    }
    /// <summary>
    /// Does nothing while inactive or dead. It handles the invulnerability countdown, then HP bar
    /// position and auto-hide.
    /// </summary>
    protected virtual void Update()
    {
        if (!isActivated || isDead) return;

        if (isInvulnerable)
        {
            // handle invulnerable here
            if (invulnerableTimer > 0f)
            {
                // The exit runs on the next frame after the timer drops below zero, not on the
                // frame it crosses.
                invulnerableTimer -= Time.deltaTime;
            }
            else if (invulnerableTimer < 0f)
            {
                invulnerableTimer = 0f;
                ExitInvulnerable();
            }
        }

        if (showHPBar && ui_zombie_hpBar != null)
        {
            if (hpBarFollowObject && !character.IsBoss)
            {
                // A squared distance of 4 means 2 world units. Farther than that the bar snaps
                // into place, as after a teleport; nearer, it eases in at 5 times deltaTime per
                // frame.
                if ((ui_zombie_hpBar.transform.position - HpBarPosition).sqrMagnitude > 4f)
                {
                    ui_zombie_hpBar.transform.position = HpBarPosition;
                }
                else
                {
                    ui_zombie_hpBar.transform.position = Vector3.Lerp(ui_zombie_hpBar.transform.position, HpBarPosition, 5f * Time.deltaTime);
                }
            }

            if (m_shield != null && ui_zombie_hpBar.bar_special != null)
            {
                ui_zombie_hpBar.bar_special.SetValue(m_shield.StackLevel);
            }

            // Auto-hide only applies without a shield. When the low-HP display option is on, the
            // bar stays visible once HP is at or below the fatal threshold fraction of max HP.
            if (m_shield == null && showHPBarDuration > 0f && (Time.time - lastShowHpBarTime) > showHPBarDuration)
            {
                if (!SingleInstance<BattleController>.Instance.showZombieHpBarInLowHp || hitPoint > SingleInstance<BattleController>.Instance.fatalHealthThreshold * maxHitPoint)
                {
                    HideHpBar();
                }
            }
        }
    }

    /// <summary>
    /// Time.deltaTime read inside FixedUpdate gives the fixed step in Unity, so this bounds check
    /// runs about once per second of game time.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        if (!isActivated) return;
        if (checkPositionWithinBorder_timer > 0f)
        {
            checkPositionWithinBorder_timer -= Time.deltaTime;
        }
        else
        {
            checkPositionWithinBorder_timer = 1f;
            //非主畫面超出邊界
            Rect2D mainZone = SingleInstance<BattleController>.Instance.CurrentStage.MainZone;
            // The limits are offsets from the stage's main zone. For example, with left 10 and
            // width 30, x above 15 or below -25 counts as outside, as does y outside -20..15.
            if (transform.position.y < -20f ||
                transform.position.y > 15 ||
                transform.position.x > mainZone.left + 5f ||
                transform.position.x < mainZone.left - mainZone.width - 5f ||
                transform.position.z > mainZone.bottom + 5f)
            {
                // OnDisappear is called even when OnDeath declined, for example while
                // invulnerable, so an escaped zombie is always removed or pooled.
                OnDeath();
                OnDisappear();
            }
        }
    }

    #endregion monobehavior end

    #region IAttributeContainerReference<Character> start
    /// <summary>
    /// The cast requires the data to be a Zombie, or it throws InvalidCastException. The back-link
    /// to this GameObject is set here.
    /// </summary>
    public void SetClassInstance(Character data)
    {
        character = (Zombie)data;
        character.MyGameObject = gameObject;
    }

    public virtual Character GetClassInstance()
    {
        return character;
    }
    #endregion IAttributeContainerReference<Character> end
    #region override start

    public override void OnBallHit(Collider ball, Vector3 position)
    {
        base.OnBallHit(ball, position);
        SpawnParticle(fx_damaged_param);
        // A ball hit clears the flag, so flipper hits count again after the ball has touched this
        // zombie.
        ToggleIgnoreFlipperHit(false);
    }

    /// <summary>
    /// If the zombie died during the delay, the pending damage is dropped and only the disappear
    /// step is run.
    /// </summary>
    public System.Collections.IEnumerator ApplyDelayedDamage(CalculatedDamageData damageData, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (isDead)
        {
            ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDisappear());
        }
        else
        {
            OnApplyDamage(damageData);
        }
    }
    /// <summary>
    /// changeColorMod must be non-null here. The tint is removed by its name after
    /// waitForDamageTintChange, which is cached to avoid allocating per hit.
    /// </summary>
    private IEnumerator ChangeTintColorOnDamaged()
    {
        //PushColorChange
        changeColorMod.PushColorChange(damaged_TintChangeMod);
        yield return waitForDamageTintChange;
        changeColorMod.RemoveColorChange(damaged_TintChangeMod.name);
    }

    /// <summary>
    /// Steps run in a fixed order, so each bonus compounds on the previous ones. Invulnerable,
    /// inactive or dead zombies ignore the hit entirely.
    /// </summary>
    public override void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        if (isInvulnerable || !isActivated) return;
        if (isDead) return;

        // A counter needs the option enabled, a ball or particle source, and this zombie to be
        // mid-attack. isCounter is set first, so the bonus cannot apply twice.
        if (SingleInstance<BattleController>.Instance.supportCounterAttack && !damageData.isCounter && attackable != null && damageData.source != null && damageData.source.HasLayer(counterAttackLayer) && attackable.IsAttacking)
        {
            damageData.isCounter = true;
            // The bonus shrinks as base damage grows. With baseDamage 200, 800/1000 = 0.8; with a
            // multiplier of 1.5, counterMul is 1.2, so damage gains 240.
            var severe_downgradeMul = 800f / (800 + damageData.baseDamage);
            var counterMul = severe_downgradeMul * SingleInstance<BattleController>.Instance.CounterDamageMultiplier.CurrentValue;
            damageData.damage += (int)(damageData.baseDamage * counterMul);
        }

        if (weakOnBack && damageData.source != null && damageData.source.HasLayer(GlobalSettings.ballLayer))
        {
            Vector3 toward = damageData.source.transform.position - this.transform.position;
            toward.y = 0f;
            // The direction is flattened to the ground plane. An angle over 150 degrees from
            // forward means the ball came from behind. This uses the same formula as the counter
            // bonus and adds on top of it.
            float angle = Vector3.Angle(this.transform.forward, toward);
            if (angle > 150)
            {
                var severe_downgradeMul = 800f / (800 + damageData.baseDamage);
                var counterMul = severe_downgradeMul * SingleInstance<BattleController>.Instance.CounterDamageMultiplier.CurrentValue;
                damageData.damage += (int)(damageData.baseDamage * counterMul);
            }
        }

        // Applies only when this is the last living zombie, no waves remain, a ball dealt the hit,
        // the zombie is not a boss and the hit is not already critical.
        if (SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count == 1
            && SingleInstance<BattleController>.Instance.CurrentStage.zombieWaves.Count == 0
            && damageData.source != null && damageData.source.HasLayer(GlobalSettings.ballLayer)
            && !character.IsBoss
            && !damageData.isCritical)
        {
            bool bonus50PercentCrit = UnityEngine.Random.Range(0, 100) < 50;// 在剩下最後一隻殭屍時，有50%機率暴擊
            if (bonus50PercentCrit)
            {
                damageData.isCritical = true;
                // A 50% roll triples the damage, so 40 becomes 120 before the global multiplier
                // below.
                damageData.damage *= 3;
            }
        }

        // The global multiplier applies after all bonuses. For example, 120 × 1.25 rounds to 150.
        damageData.damage = Mathf.RoundToInt(damageData.damage * SingleInstance<BattleController>.Instance.zombieDamageMultiplier.CurrentValue);

        if (damageData.elementType != ElementType.Neutral)
        {
            try
            {
                CharacterAttributeName relativeAttr;
                if (ElementRelation.GetElementResistanceAttributeOfElement(damageData.elementType, out relativeAttr))
                {
                    float resi = character.GetAttribute((int)relativeAttr).CurrentValue;
                    float resistanceMul = DamageCalculator.DamageMultiplierElementResistance(resi);
                    int treatedElementDamage = Mathf.RoundToInt(damageData.elementDamage * resistanceMul);
                    // Resistance only removes part of the element share, and the clamp keeps total
                    // damage at least 1. With elementDamage 100 and a multiplier of 0.7, the
                    // reduction is 30; if damage were 20, the reduction is capped at 19.
                    int reduction = Mathf.Clamp(damageData.elementDamage - treatedElementDamage, 0, damageData.damage - 1);
                    damageData.damage -= reduction;
                }
            }
            catch { }
        }

        // This local keeps the value from here. The display text and the hurt-sound check use it,
        // even after the lock or low-health steps change damageData.damage, until it is reread
        // after the callbacks.
        int damage = damageData.damage;
        if (damage <= 0) return;

        if (lockHealthThreshold > 0f)
        {
            //see if hp is locked to a threshold, and would drop below the threshold when receive damage
            if (hitPoint - damage <= maxHitPoint * lockHealthThreshold)
            {
                if (hitPoint > maxHitPoint * lockHealthThreshold)
                {
                    damageData.damage = (int)(hitPoint - (lockHealthThreshold * maxHitPoint));
                }
                else
                {
                    return;
                }
            }
        }

        if (isDamagable)
        {
            if (showHPBar && isActivated)
                ShowHpBar();

            if (SingleInstance<BattleController>.Instance.fatalHealthThreshold > 0f)
            {
                //fatal attack
                if (hitPoint <= SingleInstance<BattleController>.Instance.fatalHealthThreshold * maxHitPoint)
                {
                    damageData.damage = (int)(damageData.damage * SingleInstance<BattleController>.Instance.fatalDamageMultiplier);
                }
            }

            if (doShowDamage && infoQueue != null)
            {
                // Detailed mode shows the number. Bullseye wins over counter, which wins over
                // crit, and those three play instantly in red. Plain numbers are queued at 0.6
                // size in the element relation colour.
                if (SingleInstance<BattleUILogic>.Instance.showDetailedBattleUI)
                {
                    float tsize = 55f;
                    Color ec = ElementRelation.GetElementRelationColor(damageData.elementEffect);
                    // The builder is reused for each hit, so it is emptied first.
                    ui_stringBuilder.Remove(0, ui_stringBuilder.Length);
                    if (damageData.isBullseye)
                    {
                        ui_stringBuilder.AppendFormat(ui_label_format, ui_label_bullseye, damage);
                        infoQueue.PlayInstantly(new BattleInfo(ui_stringBuilder.ToString(), Color.red, tsize));
                    }
                    else if (damageData.isCounter)
                    {
                        ui_stringBuilder.AppendFormat(ui_label_format, ui_label_counter, damage);
                        AudioManager.PlayAudio(m_Audio, sfx_countered);
                        infoQueue.PlayInstantly(new BattleInfo(ui_stringBuilder.ToString(), Color.red, tsize));
                    }
                    else if (damageData.isCritical)
                    {
                        ui_stringBuilder.AppendFormat(ui_label_format, ui_label_crit, damage);
                        AudioManager.PlayAudio(m_Audio, sfx_critReceived);
                        infoQueue.PlayInstantly(new BattleInfo(ui_stringBuilder.ToString(), Color.red, tsize));
                    }
                    else
                    {
                        tsize *= 0.6f;
                        ui_stringBuilder.Append(damage);
                        infoQueue.Enqueue(new BattleInfo(ui_stringBuilder.ToString(), ec, tsize));
                    }
                }
                else
                {
                    if (damageData.isBullseye)
                    {
                        // Simple mode shows only the label, not the number. Each label BattleInfo
                        // is built on first use, detected by empty text, and then reused.
                        if (string.IsNullOrEmpty(ui_battleInfo_bullseye.text))
                        {
                            ui_battleInfo_bullseye = new BattleInfo(ui_label_bullseye, Color.red, 55f);
                        }
                        infoQueue.Enqueue(ui_battleInfo_bullseye);
                    }
                    else if (damageData.isCounter)
                    {
                        if (string.IsNullOrEmpty(ui_battleInfo_counter.text))
                        {
                            ui_battleInfo_counter = new BattleInfo(ui_label_counter, Color.red, 55f);
                        }
                        infoQueue.Enqueue(ui_battleInfo_counter);
                    }
                    else if (damageData.isCritical)
                    {
                        if (string.IsNullOrEmpty(ui_battleInfo_crit.text))
                        {
                            ui_battleInfo_crit = new BattleInfo(ui_label_crit, Color.red, 55f);
                        }
                        infoQueue.Enqueue(ui_battleInfo_crit);
                    }

                    if (damageData.elementEffect != Relation.none && elementOwner != null)
                    {
                        elementOwner.ShowUIIndicator(false);
                    }
                }
            }

            if (m_shield != null)
            {

                // Passed by ref so the shield can absorb part or all of the hit. If nothing
                // remains, hit points, callbacks and death are all skipped.
                m_shield.BeforeDamaged(ref damageData, gameObject);

                if (damageData.damage <= 0) return;
            }

            if (m_Audio != null && damage > sfx_damaged_threshold && UnityEngine.Random.Range(0f, 1) < sfx_damaged_rate)
            {
                AudioManager.PlayAudio(m_Audio, sfx_damaged);
            }

            //call BeforeZombieDamaged
            if (!damageData.silent && BeforeZombieDamaged != null)
            {
                BeforeZombieDamaged(this, damageData);
            }

            if (!damageData.silent && beforeZombieDamagedCallbackList.Count > 0)
            {
                for (int i = 0; i < beforeZombieDamagedCallbackList.Count; i++)
                {
                    beforeZombieDamagedCallbackList[i](this, damageData);
                }
            }

            // Checked again because the shield or a callback above may have made the zombie
            // invulnerable, which cancels this hit.
            if (isInvulnerable) return;

            damage = damageData.damage;

            // The possibly modified damage from the shield and callbacks is what is subtracted and
            // added to the battle's damageDealt total.
            hitPoint -= damageData.damage;
            SingleInstance<BattleController>.Instance.damageDealt += damageData.damage;

            //change color
            if (damageData.source != null && damageData.source.HasLayer(GlobalSettings.ballLayer))
            {
                StartCoroutine(ChangeTintColorOnDamaged());
            }

            if (!damageData.silent && OnZombieDamaged != null)
            {
                OnZombieDamaged(this, damageData);
            }
            if (!damageData.silent && delegateOnDamaged != null)
                delegateOnDamaged(this, damageData);

            // The clamp happens after the damaged events fire, so their handlers may see a
            // negative hitPoint.
            if (hitPoint < 0)
            {
                hitPoint = 0;
            }

            if (CheckDeathCondition())
            {
                // Recorded before the death event so death handlers can read who dealt the killing
                // hit.
                LastFatalDamageSource = damageData.source;

                if (damageData.source == null)
                {
                }
                else
                {
                    if (damageData.source.GetComponent<PinballPhysicalLogic>() != null)
                    {
                        var currentHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
                        currentHero.kills++;
                    }
                    if (damageData.source.GetComponent<HeroLogic>() != null)
                    {
                        var currentHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
                        currentHero.kills++;
                    }

                    if (damageData.source.GetComponent<FlipperPhysicalLogic>() != null)
                    {
                        Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.KilledByFlipper);
                    }
                }
                // Death is dispatched to every IDeath component on the object, this one's OnDeath
                // included.
                ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDeath());

            }

            // At most one rage step per hit. With thresholds {0.5, 0.25}, falling below 50% sends
            // level 0 to 1, and a later hit below 25% sends it to 2.
            if (currentRageLevel < enrageThreshold.Length &&
                hitPoint < maxHitPoint * enrageThreshold[currentRageLevel])
            {
                //enrage
                ExecuteEvents.Execute<IEnragable>(gameObject, null, (x, y) => x.Enrage(currentRageLevel + 1));
            }
        }
    }
    #endregion override end
    /// <summary>
    /// Ignored if already dead or invulnerable. Otherwise it runs the base death, updates quests,
    /// may drop the collider, and tells animation, loot, attack and spell components.
    /// </summary>
    public override void OnDeath(int _deadWay = 0, bool random = true)
    {
        if (!isDead && !isInvulnerable)
        {
            base.OnDeath(_deadWay, random);

            // A kill counts as a bystander kill when the zombie's attack target was something
            // other than the ship.
            if (ExecuteEvents.CanHandleEvent<IAttackable>(this.gameObject) && (GetComponent<IAttackable>()).AttackTarget != SingleInstance<BattleController>.Instance.ShipStim)
            {
                Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.KillBystander);
            }

            var rbody = GetComponent<Rigidbody>();
            // A zombie whose Y position is frozen, or one flagged by forceDisableColliderOnDeath,
            // loses its collider. Revive turns it back on.
            if (forceDisableColliderOnDeath || (rbody.constraints & RigidbodyConstraints.FreezePositionY) > 0)
            {
                GetComponent<Collider>().enabled = false;
            }

            AudioManager.PlayAudio(m_Audio, audio_OnDeath);

            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimDeath(_deadWay, random));
            ExecuteEvents.Execute<IDropItem>(gameObject, null, (x, y) => x.DropItemOnDeath());
            ExecuteEvents.Execute<IAttackable>(gameObject, null, (x, y) => x.StopAttack());
            ExecuteEvents.Execute<ISpellCaster>(gameObject, null, (x, y) => x.FinishCastSpell());
            ignoreFlipperHit = false;


        }
    }

    /// <summary>
    /// Frozen zombies vanish after 0.1 seconds. Otherwise WaitForSeconds runs on scaled time, so
    /// scaling by timeScale keeps the real delay near disappearTime: 2 × 0.5 waits 1 scaled second,
    /// which is 2 real seconds.
    /// </summary>
    protected override IEnumerator OnDeathCoroutine()
    {
        IEffectable ef = GetComponent<IEffectable>();
        if (ef != null && ef.ContainsEffect(BattleEffectName.frozen))
        {
            yield return new WaitForSeconds(0.1f);
        }
        else
        {
            if (disappearTime > 0)
                yield return new WaitForSeconds(disappearTime * Time.timeScale);
        }
        ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDisappear());
    }

    /// <summary>
    /// Clears every battle effect first, so nothing carries into a pooled reuse. The object is
    /// pooled or destroyed only when disappearOnDeath is set.
    /// </summary>
    public override void OnDisappear()
    {

        base.OnDisappear();

        SpawnParticle(fx_disappear_param);

        ExecuteEvents.Execute<IEffectable>(gameObject, null, (x, y) => x.KillAll());

        if (disappearOnDeath)
        {
            if (useObjectrPool)
            {
                Singleton<ZombiePool>.Instance.Add(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Dead zombies cannot be healed. Overhealing is capped at maxHitPoint, and the bar is shown
    /// even for a capped heal.
    /// </summary>
    public override void OnHealed(int amount)
    {
        if (isDead) return;

        ShowHpBar();

        hitPoint += amount;
        if (hitPoint > maxHitPoint)
        {
            hitPoint = maxHitPoint;
        }
    }

    /// <summary>
    /// MaxHP is reread from the Hp attribute before hitPoint is computed, so a multiplier of 1
    /// restores full current max HP.
    /// </summary>
    public override void Revive(float reviveHPMultiplier)
    {
        isDead = false;

        // Character stat
        MaxHP = (int)character.GetAttribute((int)CharacterAttributeName.Hp).CurrentValue;
        hitPoint = (int)(maxHitPoint * reviveHPMultiplier);

        // Physical Stat
        GetComponent<Collider>().enabled = true;
        ExecuteEvents.Execute<CharacterPhysics>(gameObject, null, (x, y) => x.ConstraintRigidbody());
    }

    /// <summary>
    /// Heals by the Regeneration attribute every 5 seconds while the component is enabled. The
    /// attribute is reread each tick, so changes to it apply on the next tick.
    /// </summary>
    private IEnumerator RegenerateLife()
    {
        var wait = new WaitForSeconds(5f);
        int lifeRegen = 0;
        while (enabled)
        {
            lifeRegen = character.GetAttribute((int)CharacterAttributeName.Regeneration).CurrentIntValue;
            if (lifeRegen > 0)
            {
                OnHealed(lifeRegen);
            }
            yield return wait;
        }
    }

    /// <summary>
    /// A flipper hit only counts, spawns the hit particle and plays a sound. No damage is applied
    /// here.
    /// </summary>
    public void OnFlipperHit(FlipperGameLogic flipper)
    {
        flipperHitAmount++;
        
        SpawnParticle(fx_damaged_param);
        if(m_Audio!=null)
        AudioManager.PlayAudio(m_Audio, sfx_flipperHit);

    }

    /// <summary>
    /// Cleared on ball hit, death and disable.
    /// </summary>
    private bool ignoreFlipperHit = false;
    public void ToggleIgnoreFlipperHit(bool ignore)
    {
        ignoreFlipperHit = ignore;
    }
    public bool IgnoreFlipperHit
    {
        get { return ignoreFlipperHit; }
    }

    #endregion override end

    #region IInvulnerable start

    protected bool isInvulnerable = false;
    public bool Invulnerable { get { return isInvulnerable; } }
    /// <summary>
    /// The default of 1e8 seconds acts as indefinite until ExitInvulnerable. A repeat call only
    /// lengthens the remaining time, and the pulse coroutine is started only on entry.
    /// </summary>
    public virtual void EnterInvulnerable(float time = 100000000f)
    {
        if (!isInvulnerable)
        {
            isInvulnerable = true;
            invulnerableTimer = time;
            StartCoroutine(InvulnerableCoroutine());
        }
        else if (invulnerableTimer < time)
        {
            invulnerableTimer = time;
        }
    }

    /// <summary>
    /// Safe to call repeatedly. Only the first call after entry clears the flag and removes the rim
    /// colour.
    /// </summary>
    public virtual void ExitInvulnerable()
    {
        if (isInvulnerable)
        {
            isInvulnerable = false;
            if (changeColorMod != null)
            {
                changeColorMod.RemoveColorChange(invulnerable_colorMod.name);
            }
        }
    }

    /// <summary>
    /// Pulses the additive colour between black and gold, taking 0.1 seconds each way. It uses
    /// unscaled time, so the pulse continues while the game is paused or slowed.
    /// </summary>
    private IEnumerator InvulnerableCoroutine()
    {
        if (changeColorMod == null) yield break;
        changeColorMod.PushColorChange(invulnerable_colorMod);
        Color colorModAdditiveMax = new Color(0.75f, 0.7f, 0f, 1f);
        Color colorModAdditiveMin = new Color(0f, 0f, 0f, 1f);
        invulnerable_colorMod.additive = colorModAdditiveMax;
        float colorChangeTime = 0.1f;
        float colorChangeTimer = colorChangeTime;
        bool isFading = true;
        yield return new WaitUntil(() =>
        {
            if (!isInvulnerable) return true;
            if (isFading)
            {
                if (colorChangeTimer > 0f)
                {
                    colorChangeTimer -= Time.unscaledDeltaTime;
                }
                else
                {
                    isFading = false;
                    colorChangeTimer = 0f;
                }
            }
            else if (colorChangeTimer < colorChangeTime)
            {
                colorChangeTimer += Time.unscaledDeltaTime;
            }
            else
            {
                isFading = true;
                colorChangeTimer = colorChangeTime;
            }
            invulnerable_colorMod.additive = Color.Lerp(colorModAdditiveMin, colorModAdditiveMax, colorChangeTimer / colorChangeTime);
            // Pushed again every frame so the changed additive colour takes effect.
            changeColorMod.PushColorChange(invulnerable_colorMod);
            return false;
        });

        // Reached when the flag has already been cleared, so this only repeats the colour cleanup.
        ExitInvulnerable();
    }
    #endregion IInvulnerable end

    #region IEnragable start
    public int CurrentRageLevel { get { return currentRageLevel; } }

    /// <summary>
    /// Level 0, sent by SetActive, just resets. Level 1 alerts an idle zombie toward the ship with
    /// a rage effect. Level 2 grants fury to tier 3 and above.
    /// </summary>
    public virtual void Enrage(int rageLevel)
    {
        currentRageLevel = rageLevel;

        if (currentRageLevel == 1)
        {
            //if not attacking and is attackable
            if (attackable != null && attackable.AttackTarget == null && attackable.IsAttackable)
            {
                //spawn effect
                if (fx_rage_prefab != null)
                {
                    // The effect is parented to the zombie and placed 2 units times its Y scale
                    // above its position, so it follows the zombie and clears taller ones.
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(
                        fx_rage_prefab,
                        transform.position + (Vector3.up * 2f * transform.localScale.y),
                        fx_rage_prefab.transform.rotation,
                        transform);
                }
                GetComponent<ZombieLogic>().Alert(SingleInstance<BattleController>.Instance.ShipStim);
            }
        }
        else if (currentRageLevel == 2)
        {
            if (evolable.Tier >= 3)
            {
                //add fury buff
                var furyEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.fury, character);
                furyEffect.Sender = character;
                if (furyEffect != null)
                    ExecuteEvents.Execute<IEffectable>(gameObject, null, (x, y) => x.Add(furyEffect, false));
            }
        }
    }

    #endregion IEnragable end

    #region IHpBarOwner start

    /// <summary>
    /// Does nothing until SpawnHpBar has created a bar. It makes the bar opaque and restarts the
    /// auto-hide clock. The shield bar's max is set only when that bar is first activated.
    /// </summary>
    public override void ShowHpBar()
    {
        if (ui_zombie_hpBar == null) return;
        lastShowHpBarTime = Time.time;
        if (ui_hpBar_canvasGroup != null)
        {
            ui_hpBar_canvasGroup.alpha = 1f;
        }

        if (m_shield != null)
        {
            if (m_shield.StackLevel <= 0)
            {
                ui_zombie_hpBar.ShowSpecialBar(false);
            }
            else if (!ui_zombie_hpBar.bar_special.gameObject.activeSelf)
            {
                ui_zombie_hpBar.bar_special.gameObject.SetActive(true);
                ui_zombie_hpBar.bar_special.MaxValue = m_shield.MaxStackLevel;
                ui_zombie_hpBar.bar_special.SetValue(m_shield.StackLevel);
            }
            else
            {
                ui_zombie_hpBar.bar_special.SetValue(m_shield.StackLevel);
            }
        }
    }

    /// <summary>
    /// Bosses take the shared boss bar from the battle UI. Others spawn a pooled prefab under the
    /// world UI panel. Init and tier are redone on every call, including when a bar already exists.
    /// </summary>
    protected override void SpawnHpBar()
    {
        if (isDead) return;
        if (ui_zombie_hpBar == null)
        {
            if (character.IsBoss)
            {
                var prefab = SingleInstance<BattleUILogic>.Instance.SpawnBossHpBar();
                if (prefab != null)
                {
                    ui_zombie_hpBar = prefab.GetComponent<UIZombieHpBar>();
                    ui_hpBar_canvasGroup = prefab.GetComponent<CanvasGroup>();
                }

            }
            else if (hpBarPrefab != null)
            {
                var prefab = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(
                    hpBarPrefab,
                    HpBarPosition,
                    hpBarPrefab.transform.rotation,
                    SingleInstance<WorldUILogic>.Instance.UIPanel);

                if (prefab != null)
                {
                    ui_zombie_hpBar = prefab.GetComponent<UIZombieHpBar>();
                    ui_hpBar_canvasGroup = prefab.GetComponent<CanvasGroup>();
                }

            }
        }

        if (ui_zombie_hpBar != null)
        {
            ui_zombie_hpBar.bar_hp.Init(this);
            ui_zombie_hpBar.SetTier(GetComponent<IEvolvable>().Tier);
        }
    }

    /// <summary>
    /// Hides the bar only through alpha, so it stays spawned and keeps following the zombie.
    /// </summary>
    public override void HideHpBar()
    {
        if (ui_hpBar_canvasGroup != null)
        {
            ui_hpBar_canvasGroup.alpha = 0f;
        }
    }

    public void SetHpBarTier(int tier)
    {
        if (ui_zombie_hpBar != null)
        {
            ui_zombie_hpBar.SetTier(tier);
        }
    }
    #endregion IHpBarOwner end

    /// <summary>
    /// Hooked to the HP bar in SetActive, so an emptied bar is deactivated.
    /// </summary>
    private void UIBar_OnUIBarReachedZero(UIBar uiBar)
    {
        if (uiBar != null)
        {
            uiBar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The previous activation state decides whether regeneration restarts. Only an
    /// inactive-to-active change starts it, and any older coroutine is stopped first so two never
    /// run.
    /// </summary>
    public override void SetActive(bool active)
    {
        var cache = isActivated;
        if (active)
        {
            isActivated = true;
            if (isDead)
            {
                // A dead zombie being reactivated comes back at full HP.
                Revive(1f);
            }
            ExecuteEvents.Execute<IEnragable>(gameObject, null, (x, y) => x.Enrage(0));

            isDeathDelayed = false;

            if (!cache)
            {
                if (regenerateCoroutine != null)
                {
                    StopCoroutine(regenerateCoroutine);
                }
                regenerateCoroutine = StartCoroutine(RegenerateLife());
            }

            if (showHPBar)
            {
                SpawnHpBar();

                if (ui_zombie_hpBar != null && ui_zombie_hpBar.bar_hp != null)
                {
                    ui_zombie_hpBar.bar_hp.OnUIBarReachedZero = UIBar_OnUIBarReachedZero;
                }

                if (showHpBarOnActive)
                {
                    ShowHpBar();
                }
                else
                {
                    HideHpBar();
                }
            }
        }
        else
        {
            // Deactivating returns the HP bar to the pool if it is still active, and drops the
            // references so the next activation spawns a fresh one.
            isActivated = false;
            if (showHPBar && ui_zombie_hpBar != null && ui_zombie_hpBar.gameObject != null)
            {
                if (ui_zombie_hpBar.gameObject.activeInHierarchy)
                {
                    SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(ui_zombie_hpBar.gameObject);
                }
                ui_hpBar_canvasGroup = null;
                ui_zombie_hpBar = null;
            }
        }
    }
}
