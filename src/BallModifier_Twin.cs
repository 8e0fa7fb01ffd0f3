/*
 * Gives a ball a twin. The first time the original ball hits an enemy or destructible object it
 * spawns or re-enables a clone ball, and damage is split between the original and the clone by
 * multipliers that grow with level. From level 3, fast collisions between the original and its
 * clone spawn short-lived small clone balls, up to a level-based count tracked in the clones
 * array. The Level setter must run before HitTarget reads that array, because the setter sizes it.
 * Update then keeps the doll and shield visuals in step with whether the clone is active.
 */
using UnityEngine;
using Rewired;

public class BallModifier_Twin : BallModifier_Clone {

	public AudioClip sfx_cloneBallCreate;
	/// <summary>
	/// Slots for spawned small clone balls. A slot counts as used while it is non-null, and
	/// HitTarget fills the first null slot.
	/// </summary>
	protected GameObject [] clones;
	protected int validCloneAmount;


	protected const string smallCloneBall_Name = "twins_illusion";
	[Header("Lvl 5 Small Cloneball Radius+")]
	public bool overrideSmallCloneBallRadius;
	protected AttributeModifier ballRadiusModifier;
	[Header("Twins")]
	public float baseMainBallDamageMultiplier = 0.6f;
	public float mainBallDamageMultiplierGrowth = 0.1f;
	protected float mainBallDamageMultiplier{
		get{
			// Level 1 gives 0.6, and level 3 gives 0.6 + 2 * 0.1 = 0.8.
			return baseMainBallDamageMultiplier + (level - 1) * mainBallDamageMultiplierGrowth;
		}
	}
	public float baseCloneBallDamageMultplier = 0.4f;
	public float cloneBallDamageMultplierGrowth = 0.1f;
	protected float cloneBallDamageMultiplier{
		get{
			// Level 1 gives 0.4, and level 4 gives 0.4 + 3 * 0.1 = 0.7.
			return baseCloneBallDamageMultplier + (level - 1) * cloneBallDamageMultplierGrowth;
		}
	}

	[Header("Lvl 3-4 Small Cloneball")]
	public int smallCloneBall_baseAmount = 1;
	public int smallCloneBall_amountIncrement = 1;
	/// <summary>
	/// Below level 3 no small clones are allowed. Level 3 allows 1 and level 4 allows 1 + 1 * 1 =
	/// 2.
	/// </summary>
	protected int MaxSmallCloneBallAmount {
		get {
			if (level < 3) {
				return 0; 
			} else {
				return smallCloneBall_baseAmount + (level - 3) * smallCloneBall_amountIncrement;
			}
		}
	}
	public float collisionVelocityThreshold = 10f;
	public float smallCloneBallDamageMultiplier = 0.5f;
	public int smallCloneBall_lifetime = 10;
	protected float collisionInterval = 0.5f;
	/// <summary>
	/// Starts far in the past so the first collision already passes the 0.5 s interval check.
	/// </summary>
	protected float lastCollisionTime = -99f; 
	public float smallCloneBallRadius = 1f;

	public override int Level {
		get {
			return base.Level;
		}
		set {
			base.Level = value;
			if (MaxSmallCloneBallAmount > 0) {
				// Allocates a fresh empty array, which drops any tracked small clones. This
				// happens only when the allowed amount is above zero, so below level 3 the array
				// keeps its previous value.
				clones = new GameObject[MaxSmallCloneBallAmount];
			}
			if (level >= maxLevel) {
				// Nothing here sets the flag back to false, so it stays on once max level is
				// reached.
				overrideSmallCloneBallRadius = true;
			}
		}
	}

	protected override void Awake() {
		base.Awake();
		// Reads smallCloneBallRadius once, at Awake, so later inspector changes to it do not reach
		// this modifier.
		ballRadiusModifier = new AttributeModifier(smallCloneBallRadius, AttributeModifierAlgorithmType.Equal);
	}
	protected override void OnEnable() {
		base.OnEnable();
		// A clone instance hides its main mesh and shows the doll and shield. The original ball
		// instead takes the reduced main-ball damage multiplier.
		if (pinballGameLogic.IsClone) {
			if (ball_main != null) {
				ball_main.gameObject.SetActive(false);
			}
			if (ball_doll != null) {
				ball_doll.gameObject.SetActive(true);
			}
			if (fx_lightingShield_instance != null) {
				fx_lightingShield_instance.SetActive(true);
			}
		} else {
			pinballGameLogic.DamageMultiplier = mainBallDamageMultiplier;
		}
	}
	protected override void Update() {
		base.Update ();
		if (pinballGameLogic != null && !pinballGameLogic.IsClone) {
			// Applies only to the original ball. The shield shows while the clone is active, and
			// once the clone is gone the doll is re-shown and the shield hidden.
			if (cloneBall != null && cloneBall.activeSelf) {
				if (fx_lightingShield_instance != null) {
					fx_lightingShield_instance.SetActive(true);
				}
			} else { // if the clone is NOT in the game...
				if (ball_doll != null && !ball_doll.gameObject.activeInHierarchy) {
					ball_doll.gameObject.SetActive(true);
				}
				if (fx_lightingShield_instance != null) {
					fx_lightingShield_instance.SetActive(false);
				}
			}
		}
	}

	protected override void CreateClone() {
		base.CreateClone();
		// Clones made through CreateClone deal out-of-bound damage.
		cloneBallGameLogic.dealOutOfBoundDamageAsClone = true;
	}
		
	public override void HitTarget (GameObject target) {
		// Only the original ball reacts to hits, and only while canSpawnClone allows it.
		if (!pinballGameLogic.IsClone && canSpawnClone) {
			if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer | GlobalSettings.destructable)) {
				// The first qualifying hit creates the clone through CloneBall. Later hits
				// re-enable a deactivated clone one unit forward on z from the ball, and both
				// paths hide the doll.
				if (cloneBall == null) {
					cloneBallGameLogic = pinballGameLogic.CloneBall();
					if (cloneBallGameLogic != null) {
						cloneBall = cloneBallGameLogic.gameObject;
						cloneBallGameLogic.DamageMultiplier = cloneBallDamageMultiplier;
						if (ball_doll != null) {
							ball_doll.gameObject.SetActive(false);
						}
					}
				} else if (!cloneBall.activeSelf) {
					cloneBall.SetActive(true);
					cloneBall.transform.position = MyBall.transform.position + Vector3.forward;
					if (ball_doll != null) {
						ball_doll.gameObject.SetActive(false);
					}
				}
			}
			// Small clones need four things: a level of 3 or more, a hit on a ball-layer object,
			// at least 0.5 s since the last spawn, and the original ball on the ground.
			if (MaxSmallCloneBallAmount > 0 &&
				CustomMethods.HasLayer(1 << target.layer, GlobalSettings.ballLayer) &&
				(Time.time - lastCollisionTime) > collisionInterval &&
				pinballPhysicLogic.IsOnGround
			) {
				// Counts occupied slots and gives up when the array already holds the maximum.
				validCloneAmount = 0;
				for (int i = 0; i < clones.Length; i++) {
					if (clones[i] != null) {
						validCloneAmount += 1;
					}
				}
				if (validCloneAmount >= MaxSmallCloneBallAmount) {
					return;
				}
				if (cloneBall == target) {
					Vector3 stageCenter = SingleInstance<BattleController>.Instance.CurrentStage.transform.position;
					// Spawns only when the ball is more than 5 units behind the stage centre on z.
					if (stageCenter.z - pinballGameLogic.transform.position.z > 5f) {
						float gd_sqrMag = pinballPhysicLogic.MyRigidBody.velocity.sqrMagnitude;
						float cb_sqrMag = cloneBall.GetComponent<Rigidbody>().velocity.sqrMagnitude;
						// Compares squared speeds so no square root is needed. With a threshold of
						// 10, either ball must exceed 100 squared, which is 10 units per second.
						if (gd_sqrMag > collisionVelocityThreshold * collisionVelocityThreshold ||
							cb_sqrMag > collisionVelocityThreshold * collisionVelocityThreshold
						) {
							// Records the time before spawning so the interval check throttles
							// later collisions.
							lastCollisionTime = Time.time;
							SpawnPinballParam param = new SpawnPinballParam {
								name = smallCloneBall_Name,
								position = pinballGameLogic.transform.position,
								isClone = true,
								owner = owner,
							};
							PinballGameLogic cb = Singleton<PinballPool>.Instance.Spawn(param).GetComponent<PinballGameLogic>();
							cb.DamageMultiplier = smallCloneBallDamageMultiplier;
							cb.DelayDisappear(smallCloneBall_lifetime);
							PinballPhysicalLogic phys = cb.GetComponent<PinballPhysicalLogic>();
							if (overrideSmallCloneBallRadius) {
								// Adds the fixed-radius modifier, then reapplies the physical
								// attributes so the new radius takes effect.
								phys.RadiusAttribute.AddModifier(ballRadiusModifier);
								phys.ApplyBallPhysicalAttributes(true);
							}
							phys.AdjustVerticalPositionOnGround();
							AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_cloneBallCreate);
							// When the array length equals the maximum, the count check above
							// leaves at least one null slot here.
							for (int i = 0; i < clones.Length; i++) {
								if (clones[i] == null) {
									clones[i] = cb.gameObject;
									break;
								}
							}
						}
					}
				}
			}
		}

	}
}
