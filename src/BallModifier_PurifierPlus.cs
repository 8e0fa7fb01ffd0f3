/*
 * A purifier variant that seals harder on direct shots and, when purifying, applies the element of
 * every living hero instead of one hero in turn. HitTarget adds four stacks through the inherited
 * applySeal. purifyAllStacks replaces the inherited version entirely and uses createPurifyFX and
 * purifyColor to give each sealed enemy one tinted effect per living hero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class BallModifier_PurifierPlus : BallModifier_Purifier
{
    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);
        if (CustomMethods.HasLayer(target, hitLayer.value))
        {
            // Four stacks are added only when the game logic reports a direct shoot and the target
            // is on the hit layer.
            if (this.pinballGameLogic.IsDirectShoot)
            {
                this.applySeal(target, 4);
            }
        }
    }

    public override void purifyAllStacks()
    {
        BattleController battleController = SingleInstance<BattleController>.Instance;
        if (battleController == null || battleController.CurrentBattleState != BattleController.State.inStage)
        {
            return;
        }

        // No hero cursor is used here, so purify_lastHeroIndex stays unchanged.
        this.purify_lastFrame = Time.frameCount;

        List<GameObject> enemyUnits = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
        for (int i = 0; i < enemyUnits.Count; i++)
        {
            GameObject zombie = enemyUnits[i];
            if (!zombie.activeSelf)
            {
                continue;
            }

            IEffectable effectable = zombie.GetComponent<IEffectable>();
            if (effectable != null)
            {
                List<BattleEffect> effects = effectable.List;
                for (int j = 0; j < effects.Count; j++)
                {
                    BattleEffect battleEffect = effects[j];
                    if (battleEffect.EffectName == BattleEffectName.exorcised)
                    {
                        // Damage is dealt once per enemy from its stack count, while the hero loop
                        // below adds one flash and one effect per living hero; with three living
                        // heroes whose elements have entries and 2 stacks, the enemy gets three
                        // effects, each lasting twice its base duration.
                        this.dealDamage(zombie, battleEffect.StackLevel);

                        for (int index = 0; index < Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; index++)
                        {
                            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[index].MyHealth.IsDead)
                            {
                                this.createPurifyFX(zombie, this.purifyColor(Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[index].Element));
                                this.addEffect(zombie, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[index].Element, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[index], battleEffect.StackLevel);
                            }
                        }

                        // One stack is spent per enemy per purify, whatever the number of heroes;
                        // the level 5 roll can restore it.
                        battleEffect.RemoveStack(1);
                        if (this.Level >= 5 && UnityEngine.Random.Range(0f, 1f) <= this.nonRemovalChance)
                        {
                            battleEffect.AddStack(1);
                        }

                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds the first element entry for Element, multiplies the pooled effect's duration by
    /// StackLevel and adds the effect to the target; errors are logged, and with no matching entry
    /// no effect is added.
    /// </summary>
    public override void addEffect(GameObject target, ElementType Element, Character source, int StackLevel)
    {
        for (int i = 0; i < this.elementDataArray.Length; i++)
        {
            if (this.elementDataArray[i].element == Element)
            {
                try
                {
                    BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(this.elementDataArray[i].effectName, this.elementDataArray[i].effectParam, source);

                    //Duration=Stack-level * base duration
                    effect.param.duration *= StackLevel;

                    if (effect is BattleEffectChill)
                    {
                        ((BattleEffectChill)effect).canUpgradeToFreeze = true;
                        ((BattleEffectChill)effect).currentFrozenEffectDurationMultiplier = 0.5f;
                    }

                    ExecuteEvents.Execute<IEffectable>(target, null, (x, y) =>
                    {
                        x.Add(effect, false);
                    });
                }
                catch
                {
                    Debug.LogErrorFormat("Failed to append element {0} to target.", Element);
                }
                break;
            }
        }
    }

    protected void createPurifyFX(GameObject target, Color fxPurifyColor)
    {
        // Spawns the purify prefab from the battle pool at the target, with the prefab's own
        // rotation, and sets its particle start colour; a missing ParticleSystem is logged.
        GameObject instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.fxPurify, target.transform.position, this.fxPurify.transform.rotation);
        try
        {
            var particleSystem = instance.GetComponent<ParticleSystem>();
            var main = particleSystem.main;
            main.startColor = fxPurifyColor;
        }
        catch
        {
            Debug.LogErrorFormat("Failed to set the color for purify fx instance.");
        }
    }

    protected Color purifyColor(ElementType elementType)
    {
        for (int i = 0; i < this.elementDataArray.Length; i++)
        {
            if (this.elementDataArray[i].element == elementType)
            {
                return this.elementDataArray[i].color;
            }
        }

        // White is the fallback here, unlike the yellow used by the inherited purify.
        return Color.white;
    }
}
