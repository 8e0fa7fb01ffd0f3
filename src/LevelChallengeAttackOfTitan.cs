/*
 * Turns zombies into giants that burst into three smaller copies. Tracking sets the battle-wide
 * zombie scale and its cap, enlarges zombies already in the stage, and listens for zombie deaths
 * and activations. Two events lead to SplitGiantZombie: a zombie that dies, or a non-boss zombie
 * still alive and active 30 seconds after activation. For a grounded giant it kills the zombie if
 * needed, plays an explosion effect and spawns three faster copies that target the ship. Copies
 * get a random scale of 0.5 to 0.8, so they never pass the size check and cannot split again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeAttackOfTitan : LevelChallengeSpecialMode
{
	private int maxRangedZombieHitAmount = 2;
	/// <summary>
	/// Set from param1 in SetCondition and kept within 1 to 3 after that call; 2 is used until
	/// then.
	/// </summary>
	private float scaleMultiplier = 2f;
	private AttributeModifier hpMod;
    private float hpModValue = 1f;
	private AttributeModifier speedMod;
	private float speedModValue = 2f;
    private AttributeModifier atkRangeMod;
	private GameObject fx_clone_prefab;

	public LevelChallengeAttackOfTitan() : base()
	{
		this.type = LevelChallenge.Type.attackOfTitan;

		hpMod = new AttributeModifier(hpModValue, AttributeModifierAlgorithmType.Equal);
        speedMod = new AttributeModifier(speedModValue, AttributeModifierAlgorithmType.Addition);
        atkRangeMod = new AttributeModifier(10f, AttributeModifierAlgorithmType.Equal);
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);

		// An unparseable or non-positive param1 falls back to 2, and the clamp then maps it into 1
		// to 3. For example, "0.5" becomes 1, "5" becomes 3, and "-1" or text gives 2.
		if (!float.TryParse(data.param1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out scaleMultiplier) || scaleMultiplier <= 0f)
		{
			scaleMultiplier = 2f;
		}

		scaleMultiplier = Mathf.Clamp(scaleMultiplier, 1f, 3f);

        return true;
    }

	public override void StartTracking()
	{
		base.StartTracking();

		//Zombies is 200% Bigger in size

		SingleInstance<BattleController>.Instance.zombieScaleMultiplier = scaleMultiplier;
		SingleInstance<BattleController>.Instance.zombieMaxScale = 2.3f;

		DamagableLogic.OnDamagableObjectDie += DamagableZombieLogic_OnDamagableObjectDie;
		ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;

		// The explosion effect is loaded once and reused in later tracking runs.
		if(fx_clone_prefab == null){
			fx_clone_prefab = Resources.Load<GameObject>("Prefabs/Particles/ParticleGenericPropExplode_Huge");
		}

		// Zombies present before tracking started are enlarged here by the same multiplier.
		ZombieLogic[] zombies = SingleInstance<BattleController>.Instance.CurrentStage.GetComponentsInChildren<ZombieLogic>();
		foreach(ZombieLogic zombie in zombies){
			zombie.transform.localScale *= this.scaleMultiplier;
		}
	}

	public override void StopTracking()
	{
		base.StopTracking();

		SingleInstance<BattleController>.Instance.zombieScaleMultiplier = 1f;
		// Restores the values used outside this challenge.
		SingleInstance<BattleController>.Instance.zombieMaxScale = 99f;

		DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;
		ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
	}

	private void SplitGiantZombie(GameObject zombie)
	{
		var health = zombie.GetComponent<IHealth>();
		// A living giant on the ground, such as one reached through the timer, is first killed
		// through its IDeath handler so the copies replace it. A zombie already dead from damage
		// skips this step.
		if(health != null && !health.IsDead && zombie.transform.localScale.x > 1f && zombie.transform.position.y < 0.1f){
			ExecuteEvents.Execute<IDeath>(zombie, null, delegate (IDeath x, BaseEventData y)
			{
				x.OnDeath(0, true);
			});
		}

		Vector3 localScale = zombie.transform.localScale;
        // A scale above 1 marks a giant, and y under 0.1 means it is on the ground; airborne or
        // small zombies spawn nothing.
        if (localScale.x > 1f){
			var pos = zombie.transform.position;
			if(pos.y < 0.1f){
				if(fx_clone_prefab != null){
					SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_clone_prefab, zombie.transform.position, fx_clone_prefab.transform.rotation, null);
				}

				var zombieLogic = zombie.GetComponent<ZombieLogic>();

				int spnAmount = 3;
				for (int i = 0; i < spnAmount; i++)
				{
					var pointLocation = CustomMethods.RandomHorizontalPointInsideUnit(zombieLogic.transform.position, 1.5f, 0f);
					// A copy's z is never greater than the parent's z.
					pointLocation.z = Mathf.Min(pointLocation.z, zombieLogic.transform.position.z);
                    // Each copy reuses the parent's zombie name, element, rotation and parent
                    // transform.
                    GameObject newInstance = Singleton<ZombiePool>.Instance.Spawn(zombieLogic.ZombieInstance.Name, pointLocation, zombieLogic.transform.rotation, zombieLogic.transform.parent, 1f, 1, zombieLogic.ZombieInstance.Element);
					var newZombieLogic = newInstance.GetComponent<ZombieLogic>();

					var rangeAtk = newZombieLogic.GetComponent<BasicCharacterRangeAttack>();
					// Only ranged copies become immune to all effects and get the attack range and
					// max HP multiplier modifiers. Their MaxHP is then set from the truncated
					// attribute value.
					if(rangeAtk != null){
						ExecuteEvents.Execute<IEffectImmune>(newInstance, null, delegate (IEffectImmune x, BaseEventData y)
                        {
						    x.ImmuneToAllEffects = true;
                        });
						newZombieLogic.ZombieInstance.GetAttribute(CustomAttribute.Type.attackRange).AddModifier(atkRangeMod);
						newZombieLogic.ZombieInstance.GetAttribute(CustomAttribute.Type.maxHPMultiplier).AddModifier(hpMod);
						newZombieLogic.GetComponent<IHealth>().MaxHP = (int)newZombieLogic.ZombieInstance.GetAttribute(CustomAttribute.Type.maxHPMultiplier).CurrentValue;
					}

					// Every copy, ranged or not, gets the +2 move speed multiplier modifier.
					newZombieLogic.ZombieInstance.GetAttribute(CustomAttribute.Type.moveSpeedMultiplier).AddModifier(this.speedMod);

					ExecuteEvents.Execute<IActive>(newInstance, null, delegate (IActive x, BaseEventData y)
					{
						x.SetActive(true);
					});
					newInstance.GetComponent<Rigidbody>().mass = 1f;
					newInstance.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.5f, 0.8f);
					// Copies are given the ship as their attack target.
					ExecuteEvents.Execute<IAttackable>(newInstance, null, delegate (IAttackable x, BaseEventData y)
					{
						((IAttackTarget)x).SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim);
					});
				}
			}
		}
	}

	private void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
	{
		// Bosses and objects without the zombie tag never get the timer. The coroutine runs on the
		// zombie itself, so Unity stops it if that zombie is deactivated or destroyed.
		if (zombie.CompareTag(GlobalSettings.tag_zombie) && !zombie.isBoss)
        {
			zombie.StartCoroutine(ForceSplitZombie(zombie.gameObject, 30));
		}
	}

	private void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagable)
	{
		if (damagable is DamagableZombieLogic)
		{
			this.SplitGiantZombie(damagable.gameObject);
		}
	}

	//Zombie must split into 3 if it still alive after 30 seconds.
    private IEnumerator ForceSplitZombie(GameObject zombie, int delay){
		// After the wait, the object may be destroyed, inactive or dead, so it is checked again
		// before splitting.
		yield return new WaitForSeconds(delay);
		if (zombie != null && zombie.activeSelf){
			var health = zombie.GetComponent<IHealth>();
            if (health != null && !health.IsDead)
			{
				this.SplitGiantZombie(zombie);
			}
		}
	}
}
