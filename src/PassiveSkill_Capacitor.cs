/*
 * Once the battle begins, multiplies every hero's HighLevelAttack, provided at least one hero is
 * of the Nature element; above level 3 it also multiplies HighLevelNumber. From level 5, through
 * the effect-added event, it doubles the duration of shock effects put on enemy-layer objects by
 * non-zombie senders. The modifiers are built at battle start from the level at that moment.
 */
using UnityEngine;
using System.Collections;

public class PassiveSkill_Capacitor : PassiveSkill
{

    public GameObject fx_buff;
    GameObject fx_buff_instance;

    const float shockDurationMultiplier = 2f;

    /// <summary>
    /// With the defaults, the attack factor is 1.08 at level 1 and 1.28 at level 5. The magic
    /// factor is 1.13 at level 4 and 1.28 at level 5.
    /// </summary>
    float atkFactor { get { return (1.03f + 0.05f * (level)); } }
    float mgcFactor { get { return (0.98f + 0.15f * (level - 3)); } }

    AttributeModifier atkModifier;
    AttributeModifier mgcModifier;
    AttributeModifier shockDurationModifier;

    bool withBattery { get { return level >= 5; } }
    bool withWisdom { get { return level > 3; } }

    void OnEnable()
    {
        StartCoroutine(DelayStart());
        EffectableObject.OnBattleEffectAdded += EffectableObject_OnBattleEffectAdded;
    }

    void OnDisable()
    {
        foreach (Hero h in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
        {
            h.GetAttribute(CharacterAttributeName.HighLevelAttack).RemoveModifier(atkModifier);
            if (withWisdom)
            {
                h.GetAttribute(CharacterAttributeName.HighLevelNumber).RemoveModifier(mgcModifier);
            }
        }

        EffectableObject.OnBattleEffectAdded -= EffectableObject_OnBattleEffectAdded;
        Destroy(fx_buff_instance);
    }

    IEnumerator DelayStart()
    {

        yield return new WaitUntil(() => BattleController.Instance.IsBattleBegan);

        atkModifier = new AttributeModifier(atkFactor, AttributeModifierAlgorithmType.LinearMultiplication);
        if (withWisdom)
        {
            mgcModifier = new AttributeModifier(mgcFactor, AttributeModifierAlgorithmType.LinearMultiplication);
        }
        if (withBattery)
        {
            shockDurationModifier = new AttributeModifier(shockDurationMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
        }

        // One Nature hero is enough to buff all heroes, whatever their element.
        if (GlobalGameController.Instance.CurrentPlayer.heroSequence.heros.FindIndex(x => x.Element == ElementType.Nature) >= 0)
            foreach (Hero h in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
            {
                fx_buff_instance = Instantiate(fx_buff);
                h.MyGameObject.GetComponent<HeroLogic>().AddBuffFx(fx_buff_instance);
                h.GetAttribute(CharacterAttributeName.HighLevelAttack).AddModifier(atkModifier);
                if (withWisdom)
                {
                    h.GetAttribute(CharacterAttributeName.HighLevelNumber).AddModifier(mgcModifier);
                }
            }
    }

    void EffectableObject_OnBattleEffectAdded(EffectableObject effectableObj, BattleEffect effect)
    {
        // withBattery is tested first, so the shock modifier, which is created only from level 5,
        // is not read at lower levels.
        if (withBattery
            && shockDurationModifier.value != 0
            && effect.EffectName == BattleEffectName.shock
            && CustomMethods.HasLayer(effectableObj.gameObject, GlobalSettings.enemyLayer)
            && effect.Sender != null
            && !(effect.Sender is Zombie))
        {
            effect.DurationAttribute.AddModifier(shockDurationModifier);
            // Restarts the effect's timer at the extended maximum duration.
            effect.ResetTimeToMaxDuration();
        }
    }
}
