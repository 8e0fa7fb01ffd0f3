/*
 * Adds three flipper upgrades: glowing effects on both flippers, homing that steers a hit ball
 * toward the zombie nearest the kick direction, and extra damage and ball-reload time cut when a
 * flipper hits a zombie. The homing runs from the static flipper-hit event, which is subscribed in
 * OnEnable and removed in OnDisable. The damage and reload parts override hooks from the base
 * flipper skill and call the base version first. The effects are placed by a coroutine that waits
 * until the battle has begun, because the flippers it attaches them to come from the battle's
 * ship.
 */
using System.Collections;
using UnityEngine;

public class PassiveSkill_StrongFlipper_2 : PassiveSkill_StrongFlipper {
	private void Awake() {
		// Slot 0 holds the left flipper's effect and slot 1 the right's. DelayInit and OnDisable
		// both depend on this order.
		empower_vfx_instanceArray = new ParticleSystem[2];
	}

	protected override void OnEnable() {
		base.OnEnable();
        FlipperPhysicalLogic.OnFlipperHitBall += this.FlipperPhysicalLogic_OnFlipperHitBall;
        StartCoroutine(DelayInit());
    }

	protected override void OnDisable() {
		base.OnDisable();
        FlipperPhysicalLogic.OnFlipperHitBall -= this.FlipperPhysicalLogic_OnFlipperHitBall;
		// Effects are moved back under this object instead of being destroyed, so a later OnEnable
		// reparents and replays the same instances rather than making new ones.
		for (int i = 0; i < empower_vfx_instanceArray.Length; ++i) {
			ParticleSystem vfx = empower_vfx_instanceArray[i];
            if (vfx != null) {
                vfx.transform.SetParent(transform);
            }
        }
	}

#pragma warning disable IDE0060 // Remove unused parameter
    private IEnumerator DelayInit(){
		yield return new WaitUntil(() =>
		{
			// Both checks are needed: the controller may not exist yet, and the ship's flippers
			// are only used once the battle has begun.
			return SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.IsBattleBegan;
		});

		for (int i = 0; i < empower_vfx_instanceArray.Length; ++i) {
			ParticleSystem vfx = this.empower_vfx_instanceArray[i];
			// Each effect is attached to the flipper's first child, so it moves with the flipper
			// as it swings.
			Transform parent_target = i == 0 ? SingleInstance<BattleController>.Instance.Ship.leftFlipper.transform.GetChild(0) : SingleInstance<BattleController>.Instance.Ship.rightFlipper.transform.GetChild(0);

            if (vfx == null) {
                GameObject vfx_obj = Instantiate(this.empower_vfx_prefab, parent_target);
                vfx = vfx_obj.GetComponent<ParticleSystem>();
                empower_vfx_instanceArray[i] = vfx;
            }
            else {
                vfx.transform.SetParent(parent_target);
            }

            vfx.transform.localRotation = Quaternion.identity;
            // The offset is in the child's local space, so it is the same on each flipper whatever
            // its rotation.
            vfx.transform.localPosition = new Vector3(135f, 0f, -50f);
            vfx.transform.localScale = Vector3.one;
            vfx.Play();
        }
	}

    [Header("Homing")]
    public float homing_duration = 0.5f;
    public GameObject homing_fx_trail;
    public SkillGrowableValue_Int homing_angleThreshold;
    /// <summary>
    /// Frame number of the last redirect. The hit handler uses it to ignore further hits for the
    /// next two frames.
    /// </summary>
    private int homing_lastFrame;

    private void RedirectBallDirection(FlipperPhysicalLogic sender, PinballPhysicalLogic ball) {
        this.homing_lastFrame = Time.frameCount;

        GameObject targetZombie = null;
        float minAngle = float.MaxValue;

        // Angles are measured from the flipper's kick direction to the line from the ball to each
        // zombie.
        var kickDirection = FlipperPhysicalLogic.GetKickDirection(sender.kickAnchor.position, ball.transform.position);
        foreach (var zombie in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies) {
            if (CustomMethods.HasLayer(zombie, GlobalSettings.enemyLayer)) {
                var health = zombie.GetComponent<IHealth>();
                if (health == null || health.IsDead) {
                    continue;
                }

                var angle = Vector3.Angle(kickDirection, zombie.transform.position - ball.transform.position);
                if (angle > 180) {
                    angle = 360 - angle;
                }
                angle = Mathf.Abs(angle);

                // Zombies outside the level's angle limit are skipped. With a limit of 30, zombies
                // at 20, 10 and 40 degrees give a choice of the one at 10; the one at 40 is never
                // a candidate.
                if (angle > this.homing_angleThreshold.finalValue(level)) {
                    continue;
                }

                if (angle < minAngle) {
                    minAngle = angle;
                    targetZombie = zombie;
                }
            }
        }

        // If no living enemy is inside the limit, the ball keeps its normal bounce and no trail is
        // shown.
        if (targetZombie != null) {
            ball.SetHomingTarget(targetZombie, homing_duration);
            ball.ShowHomingVfx(homing_fx_trail);
        }
    }

    private void FlipperPhysicalLogic_OnFlipperHitBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot) {
        // After a redirect at frame 100, hits on frames 101 and 102 are ignored and frame 103 may
        // redirect again. A limit of zero or less turns homing off for this level.
        if (homing_lastFrame + 2 >= Time.frameCount || homing_angleThreshold.finalValue(level) <= 0) {
            return;
        }

        // Only the ship's own left and right flippers trigger homing, even though the event may be
        // raised by any flipper logic.
        if (sender == SingleInstance<BattleController>.Instance.Ship.leftFlipper || sender == SingleInstance<BattleController>.Instance.Ship.rightFlipper) {
            this.RedirectBallDirection(sender, ball);
        }
    }

    [Header("VFX")]
    public GameObject empower_vfx_prefab;
    private ParticleSystem[] empower_vfx_instanceArray;


    #region - Damage -
    [Header("Attack based damage")]
    public SkillGrowableValue_Float hitDamageToAttackMultiplier;

    protected override void BeforeFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, ref CalculatedDamageData damageData, ref Vector3 kickZombieDirection, ref float kickZombieForce) {
        base.BeforeFlipperHitZombie(flipper, zombie, ref damageData, ref kickZombieDirection, ref kickZombieForce);

        // Element attack and attack are each scaled and rounded separately, then both are added.
        // With a multiplier of 0.2, element attack 37 and attack 50, the bonus is 7 + 10 = 17.
        damageData.damage = damageData.damage + Mathf.RoundToInt(owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * hitDamageToAttackMultiplier.finalValue(level));
        damageData.damage = damageData.damage + Mathf.RoundToInt(owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue * hitDamageToAttackMultiplier.finalValue(level));
    }


    [Header("Reduce Reloading Cooldown")]
    public SkillGrowableValue_Float reloadCooldown_reduction;

    protected override void AfterFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, CalculatedDamageData damageData) {
        base.AfterFlipperHitZombie(flipper, zombie, damageData);

        float reduction = reloadCooldown_reduction.finalValue(level);
        if (reduction > 0) {
            try {
                // The reduction is passed negated, so a positive value shortens the retrieve-ball
                // cooldown.
                SingleInstance<BattleController>.Instance.AddRetrieveBallCooldown(-reduction);
            }
            catch {
                // Any failure is logged and swallowed, so the hit still completes.
                Debug.LogErrorFormat("Failed to reducing reloading cooldown on hitting a zombie with the skill: {0}.", name);
            }
        }
    }
    #endregion

}
