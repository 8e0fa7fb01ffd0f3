/*
 * Gives the ball an ice charge that builds while it rests on a flipper. Flipper touch and lose
 * events set isBallOnFlipper and the start time, and Update charges the ball once the rest lasts
 * longer than baseChargeDuration. A charged hit on a hitLayer target with IEffectable clears the
 * charge, freezes the target if it is not already frozen, and deals extra elemental damage. It can
 * also throw rate-limited ice projectiles toward other live zombies. When sendProjectilesOnKilling
 * is set, hitting a frozen target that is already dead fires a full ring of projectiles. The Level
 * setter updates the freeze parameters.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_SplittingIce : BallModifier
{
	///< Charge
	[Header("Charge")]
	public GameObject fx_shell;
	bool isCharged;
	float lastStartChargeTime;
	bool isBallOnFlipper;

	///<Extra Damage
	[Header("Extra Damage")]
	public DamageCalculator.Param extraDamageParam;

	///<Spliiting Ice
	[Header("Spliiting Ice")]
	public EffectableObjectColorMod colorMod;
	BattleEffect.BasicParam frozenEffect_param;
	public float frozenEffect_baseDuration=5;
	public float frozenEffect_durationIncrement=1;

	///<Ice Projectiles
	[Header("Ice projectiles")]
	public bool sendProjectilesOnHit;
	public GameObject projectile_prefab;
	public float projectile_flyTime=20;
	public int projectile_onHit_baseAmount=1;
	public int projectile_onHit_amountIncrement=1;
	public float sendProjectilesOnHitInterval=0.5f;
	public int projectile_onHit_comboToAmount=40;
	float lastSendProjectilesOnHitTime=-99;
	public AudioClip[] audio_spawnProjectile;

	///<Ice Projectiles On Killing
	[Header("Lvl 3+ Ice projectiles On Killing")]
	public bool sendProjectilesOnKilling;
	public int projectile_onKilling_baseAmount=5;
	public int projectile_onKilling_amountIncrement=2;
	public AudioClip[] audio_spawnKillingProjectiles;

	public float baseChargeDuration=0.7f;

	public float baseExtraDamageMultiplier=1;
	public float extraDamageMultiplierIncrement=0.3f;
	/// <summary>
	/// Grows 0.3 per level above 1; for example, level 3 gives 1 + 2*0.3 = 1.6.
	/// </summary>
	float extraDamageMultiplier
	{
		get
		{
			return baseExtraDamageMultiplier+(level-1)*extraDamageMultiplierIncrement;
		}
	}

	/// <summary>
	/// Combo is added with integer division; for example, at level 2 with combo 85: 1 + 1*1 + 85/40
	/// = 4.
	/// </summary>
	int projectile_onHit_amount
	{
		get
		{
			return projectile_onHit_baseAmount+Mathf.CeilToInt(level-1)*projectile_onHit_amountIncrement+SingleInstance<BattleController>.Instance.comboManager.CurrentCombo/projectile_onHit_comboToAmount;

		}
	}
	/// <summary>
	/// The combo bonus also divides by projectile_onHit_comboToAmount; at level 3 with combo 50: 5
	/// + 0 + 50/40 = 6.
	/// </summary>
	int projectile_onKilling_amount
	{
		get
		{
			return projectile_onKilling_baseAmount+(level-3)*projectile_onKilling_amountIncrement+SingleInstance<BattleController>.Instance.comboManager.CurrentCombo/projectile_onHit_comboToAmount;
		}
	}

	public override int Level
	{
		get
		{
			return base.Level;
		}
		set
		{
			base.Level = value;
			frozenEffect_param.initDegree = 1;
			// The freeze lasts 5 seconds at level 1 and gains 1 second per level, so level 3 gives
			// 7 seconds.
			frozenEffect_param.duration= frozenEffect_baseDuration+frozenEffect_durationIncrement*(level-1);

			if(level >= 3)
			{
				sendProjectilesOnKilling = true;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// The color mod is pushed onto the ball's color changer, and frozen and chill effects are
		// pre-pooled (10 and 20).
		ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null, delegate(IChangeColorMod x, BaseEventData y) {
			x.PushColorChange(colorMod);
		});

		Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.frozen, 10);
		Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.chill, 20);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Every enable starts uncharged with the shell hidden.
		UnchargeBall();

		// The flipper events are static, so they are removed in OnDisable to stop callbacks
		// reaching a disabled modifier.
		FlipperPhysicalLogic.OnFlipperTouchBall+=FlipperPhysicalLogic_OnFlipperTouchBall;
		FlipperPhysicalLogic.OnFlipperLoseBall+=FlipperPhysicalLogic_OnFlipperLoseBall;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		FlipperPhysicalLogic.OnFlipperTouchBall-=FlipperPhysicalLogic_OnFlipperTouchBall;
		FlipperPhysicalLogic.OnFlipperLoseBall-=FlipperPhysicalLogic_OnFlipperLoseBall;
	}

	protected override void Update()
	{
		base.Update();
		if(isBallOnFlipper)
		{
			// If the ball touched the flipper at time 10.0, it charges on the first frame after
			// 10.7 while it stays on the flipper.
			if((Time.time-lastStartChargeTime)>baseChargeDuration && !isCharged)
			{
				ChargeBall();
			}
		}
	}

	void ChargeBall()
	{
		fx_shell.gameObject.SetActive(true);
		isCharged = true;
	}

	void UnchargeBall()
	{
		fx_shell.gameObject.SetActive(false);
		isCharged = false;
	}

	public override void HitTarget(GameObject target)
	{
		base.HitTarget(target);

		if(CustomMethods.HasLayer(target, hitLayer.value))
		{
			var effectable=target.GetComponent<IEffectable>();
			if(effectable==null)
				return;
			
			//extra one damage
			if(isCharged)
			{
				UnchargeBall();
					
				///Frozen
				var frozen=effectable.GetEffect(BattleEffectName.frozen);
				// A target that is already frozen keeps its existing effect; no second freeze is
				// added.
				if(frozen==null)
				{
					frozen=Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.frozen, frozenEffect_param, owner);
					effectable.Add(frozen);
				}


				extraDamageParam.elementMultiplier=extraDamageMultiplier;
				DamageCalculator.Calculate(owner, null,1,gameObject, extraDamageParam);

				Character defender=null;
				var characterOfTarget=target.GetComponent<IAttributeContainerReference<Character>>();
				if(characterOfTarget!=null)
				{
					defender=characterOfTarget.GetClassInstance();
				}

				///Damage
				var damageData=DamageCalculator.Calculate(owner, defender,1,gameObject, extraDamageParam);
				ExecuteEvents.Execute<IOnAppyDamage>(target, null, delegate(IOnAppyDamage x, BaseEventData y) {
					x.OnApplyDamage(damageData, true);
				});

				///Ice Projectile
				if(sendProjectilesOnHit)
				{
					// At most one volley per sendProjectilesOnHitInterval, 0.5 seconds by default.
					if((Time.time-lastSendProjectilesOnHitTime)>sendProjectilesOnHitInterval)
					{
						playAudio(audio_spawnProjectile);

						lastSendProjectilesOnHitTime=Time.time;

						int amount=projectile_onHit_amount;
						var spawnPosition=target.transform.position+Vector3.up;
						for(int i=0;i<amount;i++)
						{
							// Each projectile aims at a random live zombie other than the target;
							// when none is found, that projectile is skipped, so fewer than the
							// computed amount may fly.
							var item=SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.GetRandomItemFromList(z=>z!=target);
							if(item!=null)
							{
								var direction = item.transform.position-target.transform.position;
								direction.y=0;
								direction.Normalize();

								SendProjectiles(spawnPosition, direction);
							}
						}
					}
				}
			}

			///Ice Projectiles On Killing
			if(sendProjectilesOnKilling)
			{
				if(effectable.ContainsEffect(BattleEffectName.frozen))
				{
					var health=target.GetComponent<IHealth>();
					if(health.IsDead)
					{
						playAudio(audio_spawnKillingProjectiles);

						int amount=projectile_onKilling_amount;
						var spawnPosition=target.transform.position+Vector3.up;
						// The ring is spaced evenly; 6 projectiles are 60 degrees apart at 60, 120
						// and so on up to 360.
						var spawnAngle=360f/amount;
						for(int i=0;i<amount;i++)
						{
							var rotation=Quaternion.Euler(0, spawnAngle*(i+1), 0);
							var direction=rotation*Vector3.forward;
							direction.y=0;
							direction.Normalize();

							SendProjectiles(spawnPosition, direction);
						}
					}
				}
			}
		}
	}


	void SendProjectiles(Vector3 spawnPosition, Vector3 direction)
	{
		// The projectile spawns one unit along its direction, facing that way, then flies toward a
		// point 20 units ahead over projectile_flyTime before it is activated.
		var projectile=SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(projectile_prefab, spawnPosition+direction, Quaternion.LookRotation(direction, Vector3.up));
		if(projectile!=null)
		{
			var ammo=projectile.GetComponent<IAmmo>();
			ammo.SetOwner(owner);
			ammo.MoveTo(spawnPosition+direction*20, projectile_flyTime, 10);

			ExecuteEvents.Execute<IActive>(projectile, null, delegate(IActive x, BaseEventData y) {
				x.SetActive(true);
			});
		}
	}

	void FlipperPhysicalLogic_OnFlipperLoseBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot itemSlot)
	{
		// Only this modifier's own ball counts; the state change happens only on a transition, so
		// repeated events do not restart the charge timer.
		if(ball==pinballPhysicLogic)
		{
			if(isBallOnFlipper)
			{
				isBallOnFlipper=false;
			}
		}
	}

	void FlipperPhysicalLogic_OnFlipperTouchBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot itemSlot)
	{
		if(ball==pinballPhysicLogic)
		{
			if(!isBallOnFlipper)
			{
				lastStartChargeTime=Time.time;
				isBallOnFlipper=true;
			}
		}
	}


}
