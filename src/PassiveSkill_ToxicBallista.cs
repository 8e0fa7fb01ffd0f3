/*
 * When a ballista shot hits a zombie, leaves a poison cloud at ground level at the point of
 * impact. From level 3 the hit also deals damage based on the hero's maximum HP, and at level 5
 * extra damage against electric zombies. The Level setter precomputes the cloud duration, the
 * poison duration and the HP bonus. The handler is attached to the static ballista-hit event while
 * the component is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_ToxicBallista : PassiveSkill {
	[Header("Level 1-5")]
	public bool killActiveCloudIfAnotherIsMade;
	public GameObject poisonCloudPrefab;
	public float baseCloudDuration;
	public float cloudDurationPerLevel;
	public float basePoisonDuration;
	public float poisonDurationPerLevel;
	public float baseSuperGasDamageScale;
	public float superGasDamageScalePerLevel;
	
	[Header("Level 3-5")]
	public float baseNatureHPBonusDamage;
	public float natureHPBonusDamagePerLevel;

	[Header("Level 5")]
	public float magicBonusAgainstElectric;

	[Header("FX")]
	public GameObject ballistaFXAttachment;
	public GameObject trailFXAttachment;
	

	protected GameObject currentActiveCloud;
	protected float calculatedCloudDuration = 0f;
	protected float calculatedPoisonDuration = 0f;
	protected float calculatedNatureHPBonus = 0f;

	protected float calculatedSuperGasDamage {
		// Scales from level 1 and is multiplied by the element attack at the moment it is read.
		get { return (baseSuperGasDamageScale + (superGasDamageScalePerLevel * (Level - 1))) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue; }
	}

	public override int Level {
		get {
			return base.Level;
		}
		set {
			base.Level = value;
			calculatedCloudDuration = baseCloudDuration + (cloudDurationPerLevel * (value - 1));
			calculatedPoisonDuration = basePoisonDuration + (poisonDurationPerLevel * (value - 1));

			if (Level >= 3) {
				// The HP bonus starts at level 3. With a base of 0.05 and 0.01 per level, level 4
				// gives 0.06, and against a hero with 500 maximum HP that is 30 damage.
				calculatedNatureHPBonus = baseNatureHPBonusDamage + (natureHPBonusDamagePerLevel * (value - 3));
			} else {
				calculatedNatureHPBonus = 0;
			}
		}
	}

	void OnEnable() {
		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += onBallistaImpact;
	}

	void OnDisable() {
		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= onBallistaImpact;
	}

	float bonusImpactDamage
	{
		// Uses the current hero's maximum HP, read at the moment of impact, not the skill owner's.
		get { return calculatedNatureHPBonus * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.MaxHP; }
	}

	
	void onBallistaImpact(PinballPhysicalLogic ppl, GameObject impactedObject, ref bool keepDefaultLogic) {
		var zl = impactedObject.GetComponent<ZombieLogic>();

		if (zl != null) {
			var iHealth = zl.GetComponent<IHealth>();

			// Created fresh for each impact, so one hit's damage does not carry into the next.
			var damageData = new CalculatedDamageData();


			if (Level >= 3) {
				damageData.damage = (int)bonusImpactDamage;
				if (Level >= 5 && zl.ZombieInstance.Element == ElementType.Electricity) {
					// Electric zombies at level 5 also take magicBonusAgainstElectric times
					// the element attack.
					damageData.damage += (int)(magicBonusAgainstElectric * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue);
				}
			} else {
				// Below level 3 a zero-damage event is still sent, with the owner as its source.
				damageData.damage = 0;
			}
			
			damageData.source = owner.MyGameObject;
			ExecuteEvents.Execute<IOnAppyDamage>(impactedObject, null, (x, y) =>
			{
				x.OnApplyDamage(damageData, true);

			});
			
			// When set, the earlier cloud is turned off before the new one is created, so only the
			// latest cloud stays active.
			if (killActiveCloudIfAnotherIsMade && currentActiveCloud != null) {
				currentActiveCloud.GetComponent<CloudHandlerLogic>().disableAllClouds();
			}

			var instantiatedPoisonCloud = Instantiate(poisonCloudPrefab);
			currentActiveCloud = instantiatedPoisonCloud;

			// Y is set to 0 so the cloud sits on the ground under the zombie whatever the shot's
			// height.
			instantiatedPoisonCloud.transform.position = new Vector3(impactedObject.transform.position.x, 0f, impactedObject.transform.position.z);

			var cloudHandler = instantiatedPoisonCloud.GetComponent<CloudHandlerLogic>();
			cloudHandler.setLifetime(calculatedCloudDuration);
			cloudHandler.startingCloudType = CloudHandlerLogic.cloudType.poison;

			var poisonCloudLogic = cloudHandler.poisonCloud.GetComponent<CloudLogic_Poison>();
			poisonCloudLogic.effectParam.duration = calculatedPoisonDuration;
			// Chance and rate are fixed at 1 and do not change with level.
			poisonCloudLogic.applyChance = 1f;
			poisonCloudLogic.applyRate = 1f;

			poisonCloudLogic.defaultDamageData.source = owner.MyGameObject;

			// This runs after the impact damage has been applied, so a zombie killed by that
			// damage counts as dead and gives the cloud super-gas damage. Otherwise the cloud
			// keeps the prefab's damage.
			if (iHealth.IsDead) {
				poisonCloudLogic.defaultDamageData.damage = (int)calculatedSuperGasDamage;
			}
		}
	}
}
