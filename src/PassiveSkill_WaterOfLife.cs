/*
 * Changes how the ship takes damage from zombies, based on the zombie's element. Water zombies
 * heal the hero for a share of the hit, and electric zombies deal extra damage. From level 3 each
 * heal also hits a random zombie with chill and damage, and at level 5 a heal is doubled or
 * quadrupled when the hero's HP is low. The damage hook is added once on battle start and removed
 * on disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_WaterOfLife : PassiveSkill {
	[Header("Level 1-5")]
	public float baseHealPercent;
	public float healPercentPerLevel;
	public float baseLightningPercent;
	public float lightningPercentPerLevel;
	
	[Header("Level 3-5")]
	public float baseDamageWhenHealedScaling;
	public float damageWhenHealedScalingPerLevel;
	public float baseChillTime;
	public float chillTimePerLevel;

	[Header("Level 5")]
	public float doubleHealRequirement;
	public float quadrupleHealRequirement;
	//percent of hp we need to have to heal double!

	protected float calculatedHealPercent;
	protected float calculatedLightningPercent;
	protected float calculatedChillTime;

	protected float calculatedDamagedWhenHealedScaling {
		get {
			if (Level >= 3) {
				// Scales with the hero's high-level magic attribute, read at the time of the heal.
				return (baseDamageWhenHealedScaling + (damageWhenHealedScalingPerLevel * (Level - 3))) * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_HighLevelMagic.CurrentValue;
			} else {
				return 0f;
			}
		}
	}

	public override int Level {
		get {
			return base.Level;
		}
		set {
			base.Level = value;

			calculatedHealPercent = baseHealPercent + (healPercentPerLevel * (value - 1));
			calculatedLightningPercent = baseLightningPercent + (lightningPercentPerLevel * (value - 1));

			if (value >= 3) {
				calculatedChillTime = baseChillTime + (chillTimePerLevel * (value - 3));
			} else {
				// Below level 3 the chill time is set to 1, although chill is only applied from
				// level 3.
				calculatedChillTime = 1f;
			}
		}
	}

	void OnEnable() {
		BattleController.OnBattleBegan += onBattleBegan;
	}

	void OnDisable() {
		BattleController.OnBattleBegan -= onBattleBegan;
		DamagableShip.beforeSufferDamage -= beforeShipSufferDamage;
		// Clearing the flag lets the next battle start subscribe the handler again after
		// re-enabling.
		registered = false;
	}


	private bool registered;


	void onBattleBegan() {
		
		// The flag stops a repeated battle-start event from adding the handler twice.
		if (!registered) {
			DamagableShip.beforeSufferDamage += beforeShipSufferDamage;
			registered = true;
		}
	}

	void beforeShipSufferDamage(DamagableShip ship, ref CalculatedDamageData damageData) {

		// Only positive damage with a known source can trigger either effect.
		if (damageData.damage > 0 && damageData.source != null ) {
			var zombie = damageData.source.GetComponent<ZombieLogic>();
			if (zombie == null)
				return;

			if (zombie.ZombieInstance.Element == ElementType.Water ) {
				Debug.Log("Heal the player due to water source");
				healPlayer(damageData);
			}
			
			if (zombie.ZombieInstance.Element == ElementType.Electricity) {

				Debug.LogFormat("Receive {0} more damage from lightning source", (int)(damageData.damage * this.calculatedLightningPercent));
				// The lightning bonus is added to the incoming damage. Damage 10 at a 0.5 share
				// becomes 15.
				damageData.damage += (int)(damageData.damage * this.calculatedLightningPercent);
			}

		}
	}

	void healPlayer(CalculatedDamageData incomingDamageData) {
		// Truncated to an integer. Damage 10 at 0.3 heals 3.
		var finalHealing = (int)(incomingDamageData.damage * calculatedHealPercent);

		if (Level >= 3) {
			damageRandomZombie();
			if (Level >= 5) {
				// Quadruple is checked first, so an HP ratio below both limits gets ×4. For
				// example, 3 becomes 12.
				if ((Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.CurrentHP / (float)Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.MaxHP) < this.quadrupleHealRequirement) {
					finalHealing *= 4;
				}
				else if ((Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.CurrentHP / (float)Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.MaxHP) < this.doubleHealRequirement) {
					finalHealing *= 2;
				}
			}
		}

		Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.OnHealed(finalHealing);
	}

	void damageRandomZombie() {
		var temp_data = new CalculatedDamageData();
		temp_data.damage = (int)calculatedDamagedWhenHealedScaling;
		temp_data.source = owner.MyGameObject;

		// The target is picked at random from the stage's alive-zombie list.
		var target = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[UnityEngine.Random.Range(0, SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count)];


		if (ExecuteEvents.CanHandleEvent<IEffectable>(target)) {
			// Chilling
			if (Level >= 3) {
				var effectable = target.GetComponent<EffectableObject>();
				// This check runs before the new chill below is added, so damage is doubled only
				// if the target was already chilled or frozen.
				if (effectable.ContainsEffect(BattleEffectName.chill) || effectable.ContainsEffect(BattleEffectName.frozen)  ) {
					temp_data.damage *= 2;
				}
			}

			BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.chill, owner);
			effect.param.duration = calculatedChillTime;
			effect.param.initDegree = 1f;
			

			if (effect != null) {
				ExecuteEvents.Execute<IEffectable>(target, null, (x, y) =>
				{
					x.Add(effect, false);
				});
			}
		}
		
		
		// Damage is applied whether or not the target can take effects.
		ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
		{
			x.OnApplyDamage(temp_data, true);
		});
		
	}


}
