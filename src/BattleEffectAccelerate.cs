/*
 * Speeds up a character for a time. Start adds a speed multiplier and an attack-interval
 * multiplier to the target character's attributes and spawns a pooled particle that follows the
 * target. Update counts the timer down and calls Die when it runs out or the target is gone. Die
 * removes both modifiers, returns the particle to the pool and then runs the base cleanup.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectAccelerate : BattleEffect {
	private AttributeModifier speedMod;
	private AttributeModifier attackIntervalMod;
	private Character targetCharacter;

	static GameObject particle_accelerationBuff_prefab;
	GameObject accelerationBuffInstance;
	/// <summary>
	/// The path is static, and the prefab it loads is cached statically and shared by all
	/// instances.
	/// </summary>
	private static string particle_accelerationBuff_path = GlobalGameAssetManager.GetResourcePath("Particle_zombie_acceleration", PrefabsGenre.Particles);

	private float speedMultiplier = 1.2f;
	private float attackIntervalMultiplier = 0.8f;

	public BattleEffectAccelerate(Character _sender) {
		attribute.name = BattleEffectName.accelerate;
		attribute.element = ElementType.None;
		sender = _sender;
		genes = BattleEffectGenre.speedMod;
		speedMod = new AttributeModifier(speedMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
		attackIntervalMod = new AttributeModifier(attackIntervalMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
		if (particle_accelerationBuff_prefab == null) {
			particle_accelerationBuff_prefab = Resources.Load<GameObject>(particle_accelerationBuff_path);
		}
	}

	public override void ClearReference () {
		// Clears the shared cache for every instance, and the next constructor call reloads it.
		particle_accelerationBuff_prefab = null;
	}

	public override void Start(GameObject _target) {
		base.Start(_target);
		// Overwrites the speed modifier's 1.2 with param.initDegree, while the attack-interval
		// modifier keeps 0.8.
		speedMod.SetValue(param.initDegree);
		if (ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(target)) {
			// The character is found only when the target handles the reference interface,
			// otherwise no modifiers are added.
			targetCharacter = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
		}
		if (targetCharacter != null) {
			targetCharacter.GetAttribute(AttributeType.Speed).AddModifier(speedMod);
			targetCharacter.GetAttribute(AttributeType.AttackInterval).AddModifier(attackIntervalMod);
		}
		timer = Duration;
		accelerationBuffInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_accelerationBuff_prefab, target.transform.position+Vector3.up*0.2f);
	}

	public override void Update() {
		// Dies before base.Update runs, so later code never dereferences a destroyed target.
		if (target == null) {
			Die();
			return;
		}
		base.Update();
		if (accelerationBuffInstance != null) {
			accelerationBuffInstance.transform.position = target.transform.position + Vector3.up * 0.1f;
		}

        // The timer runs down by frame time. The frame it goes negative, it is clamped to zero and
        // the effect dies.
        if (timer > 0) {
			timer -= Time.deltaTime;
		} else if (timer < 0) {
			timer = 0;
			Die();
		}
	}

	public override void Die() {
		if (targetCharacter != null) {
			targetCharacter.GetAttribute(AttributeType.Speed).RemoveModifier(speedMod);
			targetCharacter.GetAttribute(AttributeType.AttackInterval).RemoveModifier(attackIntervalMod);
		}
		if (accelerationBuffInstance != null) {
			// Returns the particle before base.Die clears the target reference.
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(accelerationBuffInstance);
		}
		base.Die();
	}
}
