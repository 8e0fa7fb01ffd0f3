/*
 * Tracks an enemy's hit points and routes each hit, death and disappearance through events on the
 * same GameObject. OnApplyDamage filters a hit (invulnerable, dead, health-lock floor, source
 * layer, battle state), lets one shield stack absorb it, queues damage text, subtracts hit points,
 * then raises death and enrage events. SetActive must run before a health bar exists: it revives a
 * dead instance, resets rage to level 0 and takes a bar from the battle pool, which
 * SetActive(false) or OnDisable gives back. After death, OnDeathCoroutine waits and raises
 * OnDisappear, which drops items, clears effects and pools or destroys the object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

/// <summary>
/// GetComponentInChildren in Awake also searches this object, so the required InfoQueue is always
/// found.
/// </summary>
[RequireComponent(typeof(InfoQueue))]
public class DamagablePedestriansLogic : DamagableLogic,
    IInvulnerable, IEnragable, IAttributeContainerReference<Character>, IShieldOwner {
	protected Zombie character;
	protected InfoQueue infoQueue;

	/// <summary>
	/// Null whenever no bar is held; SpawnHpBar, SetActive and OnDisable use that to decide whether
	/// to fetch or return one.
	/// </summary>
	protected UIZombieHpBar ui_zombie_hpBar;
	protected ElementOwner elementOwner;

    public bool useObjectPool;

	[Header("Hit Recovery")]
	public bool doHitRecover = true;
	public float hitRecoverTimeMultiplier = 1;

    [Header("Enrage")]
    public float[] enrageThreshold;
    protected int currentRageLevel;
    public GameObject fx_rage_prefab;

    protected IFaintable faintable;

    [Header("SFX")]
    [Range(0, 1)]
    public float sfx_damaged_rate = .3f;
    public float sfx_damaged_threshold = 15f;
    public AudioClip[] sfx_damaged;

    [Header("Others")]
    public float showHPBarDuration = 1f;
	protected float lastShowHpBarTime;

    float checkPositionWithinBorder_timer = 1f;

    protected bool isDeathDelayed;

    /// <summary>
    /// Cleared in OnDisable so a pooled instance never carries a previous shield.
    /// </summary>
    IShield m_shield;
    public IShield Shield {
        get {
            return m_shield;
        }
        set {
            m_shield = value;
        }
    }

    protected bool isInvulnerable;

	protected override void OnEnable()
	{
		base.OnEnable();
	}

	protected override void OnDisable()
	{
        base.OnDisable();
		// Only a bar active in the hierarchy is returned here; otherwise the reference is kept.
		if(ui_zombie_hpBar != null && ui_zombie_hpBar.gameObject != null
			&& ui_zombie_hpBar.gameObject.activeInHierarchy){
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(ui_zombie_hpBar.gameObject);
            ui_zombie_hpBar = null;
		}
        isInvulnerable = false;
        isDeathDelayed = false;
        Shield = null;
	}

	public override void Awake()
	{
		base.Awake();
        doCountCombo = true;
		infoQueue = GetComponentInChildren<InfoQueue>();
		elementOwner = GetComponent<ElementOwner>();

        faintable = GetComponent<IFaintable>();

        // With no head transform assigned, the body's headTop is used as a fallback.
        if (headTransform == null) {
            GenericCharacterBody body = GetComponent<GenericCharacterBody>();
            if (body != null) {
                headTransform = body.headTop;
            }
        }
	}

	protected virtual void Update()
	{
		// Inactive or dead enemies skip this, so their bar neither follows nor times out.
		if (!isActivated || isDead){
			return;
		}

        if (showHPBar)
        {
            if (hpBarFollowObject && ui_zombie_hpBar != null){
                // Moving by 5 * deltaTime of the remaining gap each frame (about 8% at 60 fps)
                // gives a smoothed follow instead of a snap.
                ui_zombie_hpBar.transform.position = Vector3.Lerp(ui_zombie_hpBar.transform.position, HpBarPosition, 5 * Time.deltaTime);
            }

            // Each hit calls ShowHpBar and refreshes the time, so with a duration of 1 and hits at
            // 3.0 s and 3.6 s the bar hides just after 4.6 s.
            if(showHPBarDuration > 0){
                // check if time for show bar have passed duration
                if (Time.time - lastShowHpBarTime > showHPBarDuration
                    && ui_zombie_hpBar != null
                    && ui_zombie_hpBar.gameObject.activeSelf)
                {
                    HideHpBar();
                }
            }
        }
    }

    protected virtual void FixedUpdate()
    {
        if (!isActivated){
            return;
        }

        if (checkPositionWithinBorder_timer > 0)
        {
            checkPositionWithinBorder_timer -= Time.deltaTime;
        }
        else
        {
            checkPositionWithinBorder_timer = 1f;
        }
    }

	public void SetClassInstance(Character data){
		// Throws InvalidCastException if data is not a Zombie; the back-link lets the data object
		// reach this GameObject.
		character = (Zombie)data;
        character.MyGameObject = gameObject;
	}

	public virtual Character GetClassInstance(){
		return character;
	}

	public override void OnBallHit(Collider ball, Vector3 position){
		base.OnBallHit(ball, position);

		GameObject f = SpawnParticle(fx_damaged_param);
		if(f != null){
			f.transform.position = position;
		}
	}

	/// <summary>
	/// The time is stamped even without a bar, so the Update timeout restarts on every call.
	/// </summary>
	public override void ShowHpBar(){
		lastShowHpBarTime = Time.time;
		if(ui_zombie_hpBar != null && ui_zombie_hpBar.gameObject != null && ui_zombie_hpBar.bar_hp != null){
            ui_zombie_hpBar.bar_hp.gameObject.SetActive(true);
		}
	}

	protected override void SpawnHpBar()
	{
		if(ui_zombie_hpBar == null && hpBarPrefab != null){
            // The bar is parented to the world UI panel, not to the enemy, which is why Update
            // moves it toward HpBarPosition.
            GameObject hpBarInst = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(
				hpBarPrefab, HpBarPosition, 
				hpBarPrefab.transform.rotation, 
				SingleInstance<WorldUILogic>.Instance.UIPanel.transform);
			
            if (hpBarInst != null)
            {
                ui_zombie_hpBar = hpBarInst.GetComponent<UIZombieHpBar>();
            }
		}
		
		if(ui_zombie_hpBar != null){
			// Rebinds the bar to this enemy on every call, including when an existing bar is
			// reused.
			ui_zombie_hpBar.bar_hp.Init(this);
		}
	}

    public override void HideHpBar()
    {
        if (ui_zombie_hpBar != null && ui_zombie_hpBar.gameObject != null && ui_zombie_hpBar.bar_hp != null)
        {
            ui_zombie_hpBar.bar_hp.gameObject.SetActive(false);
        }
    }

	void UIBar_OnUIBarReachedZero(UIBar uiBar){
		if(uiBar != null){
			uiBar.gameObject.SetActive(false);
		}
	}

	public override void SetActive(bool active){
		if(active){
			isActivated = true; 

            if (isDead) {
                // Reviving with multiplier 1 restores full hit points before the enemy is used
                // again.
                Revive(1f);
            }

            // Sent to every IEnragable on the object, this one included; level 0 makes
            // enrageThreshold[0] the next check and spawns no rage effect.
            ExecuteEvents.Execute<IEnragable>(gameObject, null, (x, y) => { x.Enrage(0); });

            isDeathDelayed = false; // Let the zombie die
            if (showHPBar){
				SpawnHpBar();
                if (ui_zombie_hpBar != null && ui_zombie_hpBar.bar_hp != null)
				{
					ui_zombie_hpBar.bar_hp.OnUIBarReachedZero = UIBar_OnUIBarReachedZero;
				}

				if(showHpBarOnActive){
					ShowHpBar();
				}
				else {
					HideHpBar();
				}
			}
		}

		else {
			isActivated = false;

			if(showHPBar && ui_zombie_hpBar != null) {
                // Unlike OnDisable, the bar goes back to the pool here whether or not it is
                // active.
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(ui_zombie_hpBar.gameObject);
                ui_zombie_hpBar = null;
			}
		}
	}

    public override void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        if (isInvulnerable) {
            return;
        }

        if (isDead){
			return;
		}

		if(lockHealthThreshold > 0){
			// Worked example: maxHitPoint 1000 and lock 0.25 give a floor of 250; at 400 HP a 300
			// hit is cut to 150, leaving exactly 250, and later hits return here and are dropped.
			if(hitPoint - damageData.damage <= (maxHitPoint * lockHealthThreshold)){
				if(hitPoint > (maxHitPoint * lockHealthThreshold)){
                    damageData.damage =  (int)(hitPoint - (lockHealthThreshold * maxHitPoint));
				}
				else {
					return;
				}
			}
		}

        // Hits from a source not on the enemy layer are ignored; a null source passes.
        if (damageData.source != null && !damageData.source.HasLayer(GlobalSettings.enemyLayer))
        {
            return;
        }

        // Damage counts only while the battle is in the inStage state.
        if (SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage)
        {
            return;
        }

		int damage = damageData.damage;
		if(damage < 0){
			Debug.LogError("damage < 0; Set to 0");
			damage = 0;
		}

        // A non-damagable enemy passes every guard but nothing changes.
        if (isDamagable)
        {
            if (showHPBar && isActivated)
            {
                ShowHpBar();
            }

            IShield shield = Shield;
            // Any hit, whatever its size, is absorbed by one stack: no text, no sound and no HP
            // change, though the bar was already shown above.
            if (shield != null && shield.StackLevel > 0) {
                try {
                    shield.RemoveStack(1);
                }
                catch (System.NullReferenceException) { }
                return;
            }

			if(doShowDamage && infoQueue != null){
    			// Detailed mode shows "CRIT 42" or " 42" coloured by element relation; otherwise
    			// only "CRIT!" and the element indicator appear.
    			if(SingleInstance<BattleUILogic>.Instance.showDetailedBattleUI){
                    float infoSize = 55;
                    Color damageColor = ElementRelation.GetElementRelationColor(damageData.elementEffect);
                    string critIndicator = damageData.isCritical ? "CRIT" : string.Empty;
                    infoQueue.Enqueue(new BattleInfo(string.Format("{0} {1}", critIndicator, damage), damageColor, infoSize));
                }
                else {
                    if (damageData.isCritical)
                    {
                        float infoSize = 55;
                        infoQueue.Enqueue(new BattleInfo("CRIT!", Color.white, infoSize));
                    }

                    if (damageData.elementEffect != Relation.none && elementOwner != null)
                    {
                        elementOwner.ShowUIIndicator(false);
                    }
                }
			}

            // Damaged Audio
            if (m_Audio != null
                && damage > sfx_damaged_threshold
                && Random.Range(0, 1f) < sfx_damaged_rate)
            {
                AudioManager.PlayAudio(m_Audio, sfx_damaged);
            }

            hitPoint -= damage;
			// Clamped at 0 so the bar and the death check never see negative health.
			if(hitPoint < 0){
				hitPoint = 0;
			}

			// Death is raised before the enrage check, so the enrage check still runs on the
			// killing hit.
			if (CheckDeathCondition()){
                ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDeath());
            }


            // Only one level rises per hit: with {0.5, 0.2} and max 100, a hit from 100 to 10
            // raises level 1, and level 2 comes on the next hit still under 20.
            if (currentRageLevel < enrageThreshold.Length && hitPoint < (maxHitPoint * enrageThreshold[currentRageLevel]))
            {
                ExecuteEvents.Execute<IEnragable>(gameObject, null, (x, y) => x.Enrage(currentRageLevel+1));
            }
        }
    }

	public override void OnDeath(int _deadWay = 0, bool random = true)
    {
        // The isDead guard keeps repeated death events from replaying sound, animation and
        // component shutdown.
        if (isDead == false)
        {
            base.OnDeath(_deadWay, random);

            GetComponent<Rigidbody>().velocity = Vector3.zero;

            // With the collider off, ball hits stop reaching this enemy until Revive turns it back
            // on.
            GetComponent<Collider>().enabled = false;

            AudioManager.PlayAudio(m_Audio, audio_OnDeath);

            if (character != null)
            {
                character.ClearAttributeModifier();
            }

            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimDeath(_deadWay, random));
            ExecuteEvents.Execute<IAttackable>(gameObject, null, (x, y) => x.StopAttack());
            ExecuteEvents.Execute<ISpellCaster>(gameObject, null, (x, y) => x.FinishCastSpell());
        }
	}

    protected override IEnumerator OnDeathCoroutine()
    {
        yield return new WaitForSeconds(disappearTime * Time.timeScale);
        // Sent to every IDeath handler on the object, so OnDisappear here runs through that event.
        ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDisappear());
    }

	public override void OnDisappear(){
		base.OnDisappear();
		SpawnParticle(fx_disappear_param);
        ExecuteEvents.Execute<IDropItem>(gameObject, null, (x, y) => x.DropItemOnDeath());
        ExecuteEvents.Execute<IEffectable>(gameObject, null, (x, y) => x.KillAll());

        // With disappearOnDeath off, the dead object stays in the scene after dropping items.
        if (disappearOnDeath)
        {
            if (useObjectPool)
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
	/// Healing a dead enemy is ignored; otherwise hit points are capped at maxHitPoint.
	/// </summary>
	public override void OnHealed(int amount){
		if(isDead){
			return;
		}

		hitPoint += amount;
		if(hitPoint > maxHitPoint){
			hitPoint = maxHitPoint;
		}
	}

    public override void Revive(float reviveHPMultiplier)
    {
        isDead = false; 
        // Reads the MaxHp attribute from character, so SetClassInstance must have run before any
        // revive.
        MaxHP = (int)character.GetAttribute(CharacterAttributeType.MaxHp).CurrentValue;
        
        // The result is truncated: maxHitPoint 250 with multiplier 0.5 gives 125.
        hitPoint = (int)(maxHitPoint * reviveHPMultiplier);

        // Enable collider
        GetComponent<Collider>().enabled = true;
        ExecuteEvents.Execute<CharacterPhysics>(gameObject, null, (x, y) => x.ConstraintRigidbody());
    }

    /* method of IInvulnerable */
    public bool Invulnerable {
        get {
            return isInvulnerable;
        }
    }

    /// <summary>
    /// Blocks all damage in OnApplyDamage until ExitInvulnerable or OnDisable clears the flag.
    /// </summary>
    public virtual void EnterInvulnerable(float time = 1E+08F) {
        isInvulnerable = true;
    }

    public virtual void ExitInvulnerable() {
        isInvulnerable = false;
    }

    public int CurrentRageLevel {
        get {
            return currentRageLevel;
        }
    }

    public virtual void Enrage(int rageLevel) {

        currentRageLevel = rageLevel;

        // Only the first rage level, and only while no attack target is set, shows the effect and
        // alerts ZombieLogic toward the ship; the spawn point sits 2 units above the pivot, scaled
        // by height.
        if (currentRageLevel == 1 && ExecuteEvents.CanHandleEvent<IAttackable>(gameObject) && GetComponent<IAttackable>().AttackTarget == null) {
            if (fx_rage_prefab != null) {
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(
                    fx_rage_prefab, 
                    transform.position + Vector3.up * 2 * transform.localScale.y, 
                    fx_rage_prefab.transform.rotation, 
                    transform);
            }

            GetComponent<ZombieLogic>().Alert(SingleInstance<BattleController>.Instance.ShipStim, false);
        }
    }
}
