/*
 * Gives a prop health that flashes, shows popup text, tracks an HP bar and scales incoming damage.
 * The prop registers for stage start and finish callbacks while enabled, and those callbacks
 * switch it on or off through SetActive. While it is active, SetActive owns an HP bar taken from
 * the pool. OnApplyDamage swaps in tinted material copies, and Update swaps the original materials
 * back once a short timer expires. At zero health the IDeath chain runs OnDeath, then the delayed
 * OnDisappear, which either pools, hides or destroys the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagablePropLogic : DamagableLogic, IInvulnerable
{
	[HeaderAttribute("Damagable Prop")]
	public int feverModeAdditionDamageMultiplier = 9999;
	
	public float particleScaleMultiplier = 0.8f;
	
	public bool doShowDamagedText = true;
	
	public bool keepGameobjectOnDisappear;
	
	public bool ignoreGlobalPropDamageMultiplier;
	
	public Color damagedMainColor = new Color(0, 0, 0);

	public Color damageAdditiveColor = new Color(0.7137255f, 0.1882353f, 0.1882353f);

	public Color deathColor = new Color(0.7f, 0.1f, 0.15f);

	public Renderer[] damagedEffectRenderers;

	/// <summary>
	/// Greater than zero while the hit flash is showing. Update restores the original materials
	/// once it drops below zero and then resets it to 0, which is the only state in which a new
	/// flash may start.
	/// </summary>
	float damagedColorTimer;

	float damagedColorTime = 0.05f;

	int additiveColorID;

	protected Material[] originalMat;

	/// <summary>
	/// Per-renderer copies made in Awake, so tinting never edits the shared materials that other
	/// objects also use.
	/// </summary>
	protected Material[] damagedMat;

	protected bool inCinematic;

	protected bool isInvulnerable;


	protected override void OnEnable()
	{
		base.OnEnable();

		// Subscribes on every enable and unsubscribes in OnDisable, so a pooled prop never
		// receives callbacks while it is inactive.
		BattleController.OnStageStartCallbackList.Add(HandleOnLevelStart);
		BattleController.OnStageFinishedCallbackList.Add(HandleOnLevelFinished);

		if (hpBarInstance != null)
		{
			ShowHpBar();
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		BattleController.OnStageStartCallbackList.Remove(HandleOnLevelStart);
		BattleController.OnStageFinishedCallbackList.Remove(HandleOnLevelFinished);

		if (hpBarInstance != null)
		{
			HideHpBar();
		}
	}

	public override void Awake()
	{
		base.Awake();
		
		disappearTime = 0.01f;

		// Falls back to every child renderer when none are assigned; the material arrays below are
		// sized from this list.
		if (m_Renderers.Length == 0)
		{
			m_Renderers = GetComponentsInChildren<Renderer>();
		}

		originalMat = new Material[m_Renderers.Length];
		damagedMat = new Material[m_Renderers.Length];

		additiveColorID = Shader.PropertyToID("_AdditiveColor");

		for (int i = 0; i < m_Renderers.Length; i++)
		{
			originalMat[i] = m_Renderers[i].sharedMaterial;
			damagedMat[i] = Instantiate(m_Renderers[i].sharedMaterial);
		}
	}

	protected void OnDestroy()
	{
		for (int i = 0; i < damagedMat.Length; i++)
		{
			Destroy(damagedMat[i]);
		}
	}

	protected void Update()
	{
		if (showHPBar)
		{
			if (hpBarFollowObject && hpBarInstance != null)
			{
				// Keeps the bar above the prop's top point, lifted by hpBarHeight and pulled
				// toward the camera by hpBarDepth.
				hpBarInstance.transform.position = TopPosition + Vector3.up * hpBarHeight - Vector3.forward * hpBarDepth;
			}

			// Hides the bar while a cinematic runs and shows it again afterwards, checking every
			// frame.
			if (SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.InCinematic)
			{
				if (hpBarInstance != null && hpBarInstance.gameObject.activeSelf)
				{
					hpBarInstance.gameObject.SetActive(false);
				}
			}
			else if (hpBarInstance != null && !hpBarInstance.gameObject.activeSelf)
			{
				hpBarInstance.gameObject.SetActive(true);
			}
		}

		if (isDead)
		{
			return;
		}

		if (damagedColorTimer > 0)
		{
			damagedColorTimer -= Time.deltaTime;
		}
		else if (damagedColorTimer < 0)
		{
			for (int i = 0; i < m_Renderers.Length; i++)
			{
			    Renderer renderer = m_Renderers[i];
			    renderer.material = originalMat[i];
			}

			damagedColorTimer = 0;
		}

	}

	public override void SetActive(bool active)
	{
		bool lastState = isActivated;

		isActivated = active;

		// Acts only on an actual change of state, so repeated calls do not spawn a second bar or
		// pool the same one twice.
		if (isActivated != lastState)
		{
			if (active)
			{
				if (showHPBar)
				{
					SpawnHpBar();

					if (showHpBarOnActive)
					{
						ShowHpBar();
					}
				}
			}
			else
			{
				if (showHPBar && hpBarInstance != null)
				{
					// Returns the bar to the shared pool and drops the reference, so the next
					// activation spawns a fresh one.
					SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(hpBarInstance.gameObject);

					hpBarInstance = null;
				}
			}
		}
	}

	public override void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
	{
		if (!isDamagable || isDead || isInvulnerable)
		{
			return;
		}

		if (damageData.damage <= 0)
		{
			return;
		}

		// Health lock: a hit may not take HP past maxHitPoint * lockHealthThreshold. The final
		// damage is cut below, after the divider and multipliers: with maxHitPoint 100, threshold
		// 0.3 and hitPoint 50, a final 40 becomes 50 - 30 = 20; once HP is at or below 30, every
		// hit is ignored.
		if (lockHealthThreshold > 0)
		{
            if (hitPoint <= maxHitPoint * lockHealthThreshold)
            {
				return;
            }
        }

		if (isDead == false)
        {
            if (isDamagable)
            {
                {
                    // Hits from the enemy layer are dropped unless canBeDamagedByZombies is set.
                    if (damageData.source != null && !canBeDamagedByZombies && CustomMethods.HasLayer(damageData.source, GlobalSettings.enemyLayer))
                    {
                        return;
                    }

                    if (ignoreGlobalPropDamageMultiplier == false)
					    damageData.damage = Mathf.RoundToInt(damageData.damage / (float)GlobalSettings.propDamageMultiplier);
				    
                    damageData.damage = Mathf.Max(1, damageData.damage);
				    
				    if (SingleInstance<BattleController>.Instance.feverManager.InFever)
                    {
					    damageData.damage = damageData.damage * feverModeAdditionDamageMultiplier;
                    }
				    else if (damageData.source != null && CustomMethods.HasLayer(damageData.source, GlobalSettings.enemyLayer))
				    {
					    // Outside fever, hits from enemy-layer sources deal 1.5 times as much, so
					    // 20 becomes 30.
					    damageData.damage = Mathf.RoundToInt(damageData.damage * GlobalSettings.zombieAttackPropDamageMultiplier);
				    }

                    if (lockHealthThreshold > 0 && hitPoint - damageData.damage <= maxHitPoint * lockHealthThreshold)
                    {
                        damageData.damage = (int)(hitPoint - lockHealthThreshold * maxHitPoint);
                    }

                    hitPoint -= damageData.damage;
                    delegateOnDamaged?.Invoke(this, damageData);
                }
            }

            if (doShowDamagedEffect)
            {
                if (showDamageFx)
                {
                    if (hitPoint > 0)
                    {
                        if (spawnFX_Damaged_ParamOnce)
                        {
                            if (didSpawnFX_Damage_Param == false)
                            {
                                didSpawnFX_Damage_Param = true;

                                SpawnParticle(fx_damaged_param);
                            }
                        }
                        else
                        {
                            SpawnParticle(fx_damaged_param);
                        }

                        if (doShowDamagedText)
                        {
                            SingleInstance<PinballUtility>.Instance.PopupInWorldCanvas(ObjectPhysicScale.GetGameObjectPhysicTop(gameObject), Singleton<TextDatabase>.Instance.gameplayData.bang, Color.white, 55, UIDynamicText.PopupStyle.fast);
                        }
                    }

                    // Starts a flash only when none is running, so rapid hits do not extend it;
                    // the tint lasts damagedColorTime seconds.
                    if (damagedColorTimer == 0)
                    {
                        for (int i = 0; i < m_Renderers.Length; i++)
                        {
                            Renderer renderer = m_Renderers[i];
                            damagedMat[i].color = damagedMainColor;
                            damagedMat[i].SetColor(additiveColorID, damageAdditiveColor);
                            renderer.material = damagedMat[i];
                        }

                        damagedColorTimer = damagedColorTime;
                    }
                }
            }

            if (CheckDeathCondition())
            {
                // Sends OnDeath to every IDeath component on this object, not only this one.
                ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDeath());
            }
        }
	}

	public override void OnDeath(int _deadWay = 0, bool random = true)
	{
		base.OnDeath(_deadWay, random);
		
		if (doShowDamagedEffect)
		{
			for (int i = 0; i < m_Renderers.Length; i++)
			{
			    Renderer renderer = m_Renderers[i];
			    // Death tint with the additive color cleared. Update stops restoring materials
			    // once isDead is set, so the tint stays.
			    damagedMat[i].color = deathColor;
			    damagedMat[i].SetColor(additiveColorID, Color.black);
			    renderer.material = damagedMat[i];
			}
		}

		ExecuteEvents.Execute<IDropItem>(gameObject, null, (x, y) => x.DropItemOnDeath());

		if (showHPBar && hpBarInstance != null)
		{
			Destroy(hpBarInstance);
		}
	}

	protected override IEnumerator OnDeathCoroutine()
	{
		yield return new WaitForSeconds(disappearTime);

        // Runs after disappearTime, which Awake sets to 0.01 seconds.
        ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDisappear());
	}

	public override void OnDisappear()
	{
		base.OnDisappear();
		
		SpawnParticle(fx_disappear_param);

		if (disappearOnDeath)
		{
			if (useObjectrPool)
			{
				SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
			}
			else
			{
				// Revives to full health and deactivates instead of destroying, so the same object
				// can be enabled again later.
				if (keepGameobjectOnDisappear)
				{	
					Revive(1f);
					gameObject.SetActive(false);
				}
				else
				{
					Destroy(gameObject);
				}
			}
		}
	}

	public virtual void HandleOnLevelStart(int levelID)
	{
		// Ignores callbacks for other levels, because every prop in the scene receives them.
		if (levelID != LevelID) return;

		SetActive(true);
	}

	public virtual void HandleOnLevelFinished(int levelID)
	{
		if (levelID != LevelID) return;

		SetActive(false);
	}

	public void EnterInvulnerable(float time = 100000000f)
    {
		// Makes OnApplyDamage ignore every hit until ExitInvulnerable clears the flag.
		isInvulnerable = true;
    }

	public void ExitInvulnerable()
    {
		isInvulnerable = false;
    }

	public bool Invulnerable => isInvulnerable;
}
