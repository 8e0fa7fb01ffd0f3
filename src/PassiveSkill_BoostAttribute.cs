/*
 * Applies one configured attribute modifier to every hero in the current player's sequence once
 * the battle has begun. Heroes added during battle also get it, through
 * HeroSequence.OnHeroAddedInBattle. Subclasses change the amount by overriding ModifierValue or
 * the start-up routine DelayActivate. Disabling unsubscribes, then removes the modifier and the
 * buff effect from the heroes in the sequence; for health attributes it also resyncs each hero's
 * MaxHP.
 */
using UnityEngine;
using System.Collections;

public class PassiveSkill_BoostAttribute : PassiveSkill
{
    public CharacterAttributeModifier attributeModifierData;

    protected AttributeModifier attributeModifier;

    #region FX

    public GameObject fx_buff;

    #endregion

    /// <summary>
    /// The default amount comes straight from the configured data; subclasses replace it with
    /// level-based formulas.
    /// </summary>
    protected virtual float ModifierValue { get { return attributeModifierData.attributeModValue; } }
    protected virtual void OnEnable()
    {
        HeroSequence.OnHeroAddedInBattle += HeroSequence_OnHeroAddedInBattle;
        StartCoroutine(DelayActivate());
    }
    protected virtual IEnumerator DelayActivate()
    {
        yield return new WaitUntil(() => BattleController.Instance.IsBattleBegan);

        // In this class the modifier is taken from the data only here, after the battle has begun.
        // AddBuffToHero then writes ModifierValue into it for each hero.
        attributeModifier = attributeModifierData.Mod;
        HeroSequence heroSequence = GlobalGameController.Instance.CurrentPlayer.heroSequence;
        for (int i = 0; i < heroSequence.heros.Count; i++)
        {
            Hero h = heroSequence.heros[i];
            AddBuffToHero(h);
        }
    }
    void AddBuffToHero(Hero hero)
    {
        attributeModifier.value = ModifierValue;
        hero.GetAttribute((int)attributeModifierData.attributeName).AddModifier(attributeModifier);
        // For HP and HighLevelHealth, the health component's MaxHP is set to the attribute's new
        // CurrentValue, truncated to int.
        if ((int)attributeModifierData.attributeName == (int)CharacterAttributeName.HP || (int)attributeModifierData.attributeName == (int)CharacterAttributeName.HighLevelHealth)
        {
            hero.MyGameObject.GetComponent<IHealth>().MaxHP = (int)hero.GetAttribute((int)attributeModifierData.attributeName).CurrentValue;
        }

        #region FX

        if (fx_buff != null)
        {
            GameObject fx_buff_instance = Instantiate(fx_buff);
            hero.MyGameObject.GetComponent<HeroLogic>().AddBuffFx(fx_buff_instance);
        }

        #endregion
    }
    protected virtual void OnDisable()
    {
        HeroSequence.OnHeroAddedInBattle -= HeroSequence_OnHeroAddedInBattle;
        HeroSequence heroSequence = GlobalGameController.Instance.CurrentPlayer.heroSequence;
        for (int i = 0; i < heroSequence.heros.Count; i++)
        {
            Hero h = heroSequence.heros[i];
            h.GetAttribute((int)attributeModifierData.attributeName).RemoveModifier(attributeModifier);

            if ((int)attributeModifierData.attributeName == (int)CharacterAttributeName.HP || (int)attributeModifierData.attributeName == (int)CharacterAttributeName.HighLevelHealth)
            {
                h.MyGameObject.GetComponent<IHealth>().MaxHP = (int)h.GetAttribute((int)attributeModifierData.attributeName).CurrentValue;
            }

            #region FX

            if (fx_buff != null)
            {
                // Buff effects are removed by the prefab's name, which matches the prefab
                // instantiated in AddBuffToHero.
                h.MyGameObject.GetComponent<HeroLogic>().RemoveBuffFx(fx_buff.name);
            }

            #endregion
        }
    }

    void HeroSequence_OnHeroAddedInBattle(Hero hero)
    {
        AddBuffToHero(hero);
    }
}
