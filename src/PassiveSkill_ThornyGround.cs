/*
 * Raises a thorn patch out of the ground in front of the ship when a stage starts, or at once if
 * the battle is already under way. The thorns damage and slow enemies that touch them. From level
 * 3 they also poison, and at level 5 they deal damage on a timer while enemies stay in contact.
 * The Level setter precomputes the slow and poison values, and setThornDamage copies them into the
 * thorn's touch-damage component once the rise has finished.
 */
using UnityEngine;
using System.Collections;

public class PassiveSkill_ThornyGround : PassiveSkill {
	[Header("Level 1-5")]
	public LayerMask hitLayer;
	public GameObject thornPrefab;
	public Vector3 thornCreationOffset;
	public Vector3 thornUndergroundLocation;
	public float thornAppearDuration;
	public float baseDamageScalingOnTriggered;
	public float damageScalingOnTriggeredPerLevel;
	public float baseZombieSpeedReduction;
	public float zombieSpeedReductionPerLevel;

	[Header("Level 3-5")]
	public float basePoisonDuration;
	public float poisonDurationPerLevel;

	[Header("Level 5")]
	public float triggerOverTimeInterval;

	protected float calculatedPoisonDuration = 0f;
	protected float calculatedZombieSpeedReduction;
	protected GameObject thornInstance;
	protected DamagableOnTouch_Ext thornInstance_dote;

	protected float calculatedDamageScale {
		// This is read each time, so it follows the current attribute: base 0.5 and 0.1 per level
		// at level 3 give 0.7 times the element attack.
		get { return (baseDamageScalingOnTriggered + (damageScalingOnTriggeredPerLevel * (Level -1))) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue; }
	}



	public override int Level {
		get {
			return base.Level;
		}
		set {
			base.Level = value;

			// The slow grows from level 1. With a base of 0.2 and 0.05 per level, level 3 gives
			// 0.3.
			calculatedZombieSpeedReduction = baseZombieSpeedReduction + (zombieSpeedReductionPerLevel * (value - 1));

			if (Level >= 3) {
				// Poison counts its per-level growth from level 3, so level 3 uses only the base
				// duration and level 5 adds two steps.
				calculatedPoisonDuration = basePoisonDuration + (poisonDurationPerLevel * (value - 3));
			}
			else {
				calculatedPoisonDuration = 0;
			}
		}
	}

	void OnEnable() {
		BattleController.OnStageStart += BattleController_OnStageStart;

		// Thorns are created right away only if the battle is past initializing. Otherwise the
		// stage-start event creates them.
		if (SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.initializing) {
			StartCoroutine(createThorns());
		}
	}

	void OnDisable() {
		BattleController.OnStageStart -= BattleController_OnStageStart;

		if (thornInstance != null) Destroy(thornInstance);
	}

	public IEnumerator createThorns()
    {
		// Only one thorn object is made. Later calls reuse it and replay the rise from
		// underground.
		if (thornInstance == null)
		{
			thornInstance = Instantiate(thornPrefab, SingleInstance<BattleController>.Instance.Ship.transform.position + thornCreationOffset + thornUndergroundLocation, Quaternion.identity);
			thornInstance_dote = thornInstance.GetComponent<DamagableOnTouch_Ext>();
		}

		float appearTimer = 0f;

		// The rise uses unscaled time, so slow motion or a time scale of zero does not stall it. A
		// duration of zero skips the loop, and the thorns appear at full height at once.
		while (appearTimer < thornAppearDuration) {
			appearTimer += Time.unscaledDeltaTime;

			// The ship position is read again each frame, so the rise follows the ship if it
			// moves.
			thornInstance.transform.position = Vector3.Lerp(SingleInstance<BattleController>.Instance.Ship.transform.position + thornCreationOffset + thornUndergroundLocation, SingleInstance<BattleController>.Instance.Ship.transform.position + thornCreationOffset, appearTimer/thornAppearDuration);

			yield return null;
		}

		// Damage is set only after the rise ends, so the values match the current Level and
		// element attack at that moment.
		setThornDamage();
		thornInstance.transform.position = SingleInstance<BattleController>.Instance.Ship.transform.position + thornCreationOffset;
    }

	public void setThornDamage() {
		thornInstance_dote.damagableLayerWhenTouching = hitLayer;
		// The scaled element attack is truncated to a whole number. A value of 7.9 deals 7.
		thornInstance_dote.SetDamage((int)calculatedDamageScale);
		thornInstance_dote.damageMode = DamagableOnTouch.DamageMode.fix;

		// The effect is reset to none first, so a later call below level 3 clears any poison set
		// earlier.
		thornInstance_dote.additionalEffect = BattleEffectName.none;
		thornInstance_dote.ignoreSuicideBombs = true;

		if (Level >= 3) {
			thornInstance_dote.additionalEffect = BattleEffectName.poisoned;
			thornInstance_dote.effectParam.duration = calculatedPoisonDuration;
			thornInstance_dote.effectParam.initDegree = 1f;
		}

		thornInstance_dote.appliesModifier = true;
		thornInstance_dote.attributeModifierData.algorithm = AttributeModifierAlgorithmType.LinearMultiplication;
		// The modifier multiplies movement speed. A reduction of 0.3 leaves zombies at 0.7 of
		// their speed.
		thornInstance_dote.attributeModifierData.attributeModValue = 1f - calculatedZombieSpeedReduction;
		thornInstance_dote.attributeModifierData.attributeName = CharacterAttributeName.MovementSpeed;
		thornInstance_dote.attributeModifierData.modDuration = triggerOverTimeInterval;

		if (Level >= 5) {
			thornInstance_dote.dealsDamageOnTick = true;
			// A zero interval is replaced in a local copy, so 1/interval stays finite and the
			// tick rate becomes almost zero.
			float tickInterval = triggerOverTimeInterval;
			if (tickInterval == 0) {
				tickInterval = 9999999f;
			}
			thornInstance_dote.ticksPerSecond = 1f/tickInterval;
		}
	}

	void BattleController_OnStageStart(int stageId) {
		StartCoroutine(createThorns());
	}
}
