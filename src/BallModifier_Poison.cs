/*
 * Gives the ball a poison look and poisons enemies it hits. While enabled it keeps a poison
 * particle object parented to this modifier and pushes a named tint onto the ball through
 * IChangeColorMod; disabling hides the particles and removes that tint by name. Every hit on an
 * enemy-layer target that accepts effects either adds a new poisoned effect from the pool or
 * stacks the existing one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Poison shoot ball. Attach an poison particle to the ball. Add an poisoned effect to each enemy that is hit.
/// </summary>
public class BallModifier_Poison : BallModifier {
    private string poisonParticlePath = GlobalGameAssetManager.GetResourcePath("PinballOnPoison", PrefabsGenre.Particles);
    private GameObject poisonParticleInstance;
    private EffectableObjectColorMod colorMod;

    private Color poisonBallTint = new Color(30f / 255, 0f / 255, 110f / 255, 1);

    private BattleEffect.BasicParam poisonEffectParam;

    protected override void Awake() {
        base.Awake();
        colorMod = new EffectableObjectColorMod("ballModPoison", true, Color.white, true, poisonBallTint);
        poisonEffectParam.initDegree = 1;
        if (poisonParticleInstance != null) {
            poisonParticleInstance.SetActive(false);
        }
        ignoreNormalBounceBallHitModifier = true;
        // Reserves 20 poisoned effects in the shared pool when the modifier wakes.
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.poisoned, 20);
    }

    protected override void OnEnable() {
        base.OnEnable();
        if (poisonParticleInstance == null) {
            // The particle object is loaded only once and reused, then reparented to this modifier
            // and reset to its position on every enable.
            poisonParticleInstance = GlobalGameAssetManager.LoadAndInstantiate(poisonParticlePath, Vector3.zero, null);
        }
        poisonParticleInstance.transform.SetParent(transform);
        poisonParticleInstance.transform.localPosition = Vector3.zero;
        poisonParticleInstance.SetActive(true);
        // The tint is pushed through the ball's IChangeColorMod handlers and later removed by the
        // name "ballModPoison", so the same name must be used in both places.
        ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null, (x, y) => {
            x.PushColorChange(colorMod);
        });
    }

    protected override void OnDisable() {
        base.OnDisable();
        poisonParticleInstance.SetActive(false);
        ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null, (x, y) => {
            x.RemoveColorChange(colorMod.name);
        });
    }

    public override void HitTarget(GameObject target) {
        base.HitTarget(target);
        if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer) && ExecuteEvents.CanHandleEvent<IEffectable>(target)) {
            IEffectable targetEnemy = target.GetComponent<IEffectable>();
            // A poisoned effect already on the enemy gets one more stack instead of a second poisoned
            // effect.
            BattleEffect existEffect = targetEnemy.GetEffect(BattleEffectName.poisoned);
            if (existEffect == null) {
                // If the pool has no poisoned effect to give, the hit applies no poison.
                BattleEffect applyEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.poisoned, owner);
                if(applyEffect != null) {
                    ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => {
                        x.Add(applyEffect, false);
                    });
                }
            }
            else {
                existEffect.AddStack(1);
            }
        }
    }
}
