/*
 * Turns the knock-down ball modifier into a rolling charge. When charged, the ball moves to
 * ingoreZombieBallLayer and shows the shield. Each enemy it strikes at speed is knocked down or
 * staggered, and each one counts toward currentRollingNum. Killing blows raise the energy cap.
 * Once the count reaches the cap, the ball drops back to notCharged. Separately, direct shots can
 * trigger an area blast that damages and fells nearby enemies. OnEnable subscribes to the physics
 * attribute event so the shield particles keep the ball's scale, and OnDisable unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BallModifier_Rolling : BallModifier_KnockDown
{
	[Header("Rolling")]
	public GameObject fx_shield;
	ScaleParticles particle_shiled_scaleParticles;
	public AudioClip[] audio_chargedRollingImpact;
	private CalculatedDamageData extraDamage;


	[Header("Lvl 5 AOE on hit")]
	public bool doAoeOnDirectShoot;
	public GameObject fx_aoe_prefab;
	Collider[] aoe_heap;
	CalculatedDamageData aoe_damageData;

	[Header("Lvl 3-5 Extra damage")]
	public float baseExtraDamageMultiplier=1;
	public float extraDamageIncrement=0.35f;
	public float aoe_radius=4;
	public float aoe_faintDuration=5;
	public float aoe_damageMultiplier=2;
	public float aoe_distanceThreshold=10;
	/// <summary>
	/// Zero below level 3, then grows linearly; for example, level 4 gives 1 + 1*0.35 = 1.35 and
	/// level 5 gives 1.7.
	/// </summary>
	private float ExtraDamageMultiplier
	{
		get
		{
			if(level<=2)
				return 0;
			else
				return baseExtraDamageMultiplier+(level-3)*extraDamageIncrement;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		if(fx_shield!=null)
			particle_shiled_scaleParticles=fx_shield.GetComponent<ScaleParticles>();
	}



	protected override void OnEnable ()
	{
		base.OnEnable ();
		pinballPhysicLogic.onPhysicAttributeApplied+=OnPinabllPhysicAttributeApplied;

		// The bonus damage is fixed when the modifier is enabled, from the owner's current Damage
		// attribute; at levels 1–2 it is 0, so the bonus hit in HitTarget is skipped.
		if(owner!=null)
			extraDamage.damage=(int)(owner.GetAttribute((int)CharacterAttributeName.Damage).CurrentValue*ExtraDamageMultiplier);
	}
	protected override void OnDisable ()
	{
		base.OnDisable ();

		if(pinballPhysicLogic!=null)
			pinballPhysicLogic.onPhysicAttributeApplied-=OnPinabllPhysicAttributeApplied;
	}
	void OnPinabllPhysicAttributeApplied(PinballPhysicalLogic pinballPhysic)
	{
		if(particle_shiled_scaleParticles!=null)
		{
			// The ball's x scale becomes the particle size, so the shield stays matched to the
			// ball after physics attributes resize it.
			particle_shiled_scaleParticles.particleSize=pinballPhysic.transform.localScale.x;
			particle_shiled_scaleParticles.UpdateScale(true);
		}

	}

	/// <summary>
	/// The uncharged mode restores the normal ball layer. Entering charged mode resets the hit
	/// counter and refills the energy cap from MaxRollingEnergy, so every charge starts fresh.
	/// </summary>
	protected override void ChangeMode(Mode _mode){
		mode=_mode;
		if(mode==Mode.notCharged)
		{
			pinballGameLogic.gameObject.layer=ballLayer;
			if(fx_shield!=null)
				fx_shield.SetActive(false);
		}
		else if(mode==Mode.charged)
		{
			pinballGameLogic.gameObject.layer=ingoreZombieBallLayer;
			currentRollingNum=0;
			currentmaxRollingEnergy=(MaxRollingEnergy);
			if(fx_shield!=null)
				fx_shield.SetActive(true);
		}
	}
	public override void HitTarget (GameObject target)
	{
		base.HitTarget (target);

		if(doAoeOnDirectShoot)
		{
			if(pinballGameLogic.IsDirectShoot)
			{
				if(CustomMethods.HasLayer(target, GlobalSettings.enemyLayer) )
				{
					Vector3 position=transform.position;
					// The blast fires only when the ball is more than aoe_distanceThreshold below
					// the ShipStim in z; with the ShipStim at z 0 and the default threshold of 10,
					// the ball must be below z -10.
					if(position.z<SingleInstance<BattleController>.Instance.ShipStim.transform.position.z-aoe_distanceThreshold)
					{
						if(aoe_heap==null)
						{
							aoe_heap=new Collider[8];
						}
						aoe_damageData.damage=((int)(owner.GetAttribute((int)CharacterAttributeName.Damage).CurrentValue*aoe_damageMultiplier));

						// The buffer is allocated once and reused, so at most 8 enemies are hit by
						// one blast and any beyond that are ignored.
						int amountToTarget=Physics.OverlapSphereNonAlloc(transform.position, aoe_radius, aoe_heap, GlobalSettings.enemyLayer);
						for(int i=0;i<amountToTarget;i++)
						{
							var zombie=aoe_heap[i].gameObject;
							ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, delegate(IOnAppyDamage x, BaseEventData y) {
								x.OnApplyDamage(aoe_damageData, true);
							});
							ExecuteEvents.Execute<IFaintable>(zombie, null, delegate(IFaintable x, BaseEventData y) {
								x.FallDown(aoe_faintDuration, true, true, FallDownAnimWay.random);
							});
						}

						if(fx_aoe_prefab!=null)
							SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_aoe_prefab, transform.position);
						
						SingleInstance<PinballUtility>.Instance.CameraShake(0.5f, 1, 60);
					}
				}
			}
		}

		if(mode==Mode.charged)
		{
			if (target == null) return;
			// Hits slower than 3 units per second (squared speed under 9) do nothing in charged
			// mode.
			if(pinballPhysicLogic.MyRigidBody.velocity.sqrMagnitude<3*3)return;
			
			if(CustomMethods.HasLayer(1 << target.layer, GlobalSettings.enemyLayer) )
			{
				pinballGameLogic.ConsumeDirectShoot(1);

				var normalBounceLogic = target.gameObject.GetComponent<NormalBounceLogic>();
				playAudio(audio_chargedRollingImpact); 

				if(normalBounceLogic != null)
				{
					if (ignoreNormalBounceBallHitModifier || normalBounceLogic.CheckBallHitModifier(pinballCollider, pinballGameLogic.transform.position))
					{
						var faintableZombieLogic=target.GetComponent<IFaintable>();
						if (faintableZombieLogic!=null&&!faintableZombieLogic.IsFallDown) 
						{
							if(faintableZombieLogic.CanAffectPhysicalEffect)
							{
								Vector3 direction= target.transform.position-pinballPhysicLogic.LastestPastFrame;
								direction.y= 0;
								direction.Normalize();


								Vector3 targetPosition=target.transform.position;
								// The push force is applied only when the target is more than 10
								// units in z from the current stage's position.
								if(Mathf.Abs(targetPosition.z-SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z)>10)
									target.GetComponent<Rigidbody>().AddForce(direction*hitForce, ForceMode.Acceleration);

								FallDownAnimWay anim;
								anim=FallDownAnimWay.random;
								// Beyond a z difference of ±0.5 it picks
								// the back or front fall, and inside that band the fall is random.
								float toLastestZ=pinballPhysicLogic.LastestPastFrame.z-target.transform.position.z;
								if(toLastestZ>0.5f)
									anim=FallDownAnimWay.back;
								else if(toLastestZ<-0.5f)
									anim=FallDownAnimWay.front;

								faintableZombieLogic.FallDown(faintDuration, false, true, anim);
								lastKnockDownZombieFrame=Time.frameCount;

								currentRollingNum++;
							}
							else
							{
								currentRollingNum++;
								faintableZombieLogic.EnterHitRecovery(2f, HitDegree.heavy, HitAnimWay.longer, false);
							}
						}

						// The bonus hit lands only on targets that are fainted with a faint time
						// of at least 3 seconds.
						if(faintableZombieLogic!=null && faintableZombieLogic.InFaint && faintableZombieLogic.FaintDuration>=3 )
						{
							if(extraDamage.damage>0)
							{
								ExecuteEvents.Execute<IOnAppyDamage>(target, null, delegate(IOnAppyDamage x, BaseEventData y) {
									x.OnApplyDamage(extraDamage, true );
								});
							}
						}

						if(ExecuteEvents.CanHandleEvent<IHealth>(target))
						{
							var zombie=target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
							// The damage is predicted and the current HP is read before
							// ApplyDamageToTarget runs; reading HP afterwards would see the
							// reduced value and break the kill check below.
							var damageData=DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, zombie, 1, pinballGameLogic.gameObject, DamageCalculator.Param.None);
							
							int healthLeft=0;
							ExecuteEvents.Execute<IHealth>(zombie.MyGameObject, null, delegate(IHealth x, BaseEventData y) {
								healthLeft=x.CurrentHP;
							});

							pinballGameLogic.ApplyDamageToTarget(target);

							// For example, with 40 HP left and 50 predicted damage, the hit counts
							// as a kill and adds extraRollingEnergyPerKill to the cap.
							if(healthLeft<=damageData.damage)
							{
								currentmaxRollingEnergy+=extraRollingEnergyPerKill;
							}

							// Once the hits reach the cap, charged mode ends and the ball returns
							// to its normal layer.
							if(currentRollingNum>=currentmaxRollingEnergy)
								ChangeMode(Mode.notCharged);
						}

						SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_ballHit_prefab, target.transform.position, fx_ballHit_prefab.transform.rotation,SingleInstance<BattleController>.Instance.CurrentStage.transform);
					}
				}
			}
		}
	}
}
