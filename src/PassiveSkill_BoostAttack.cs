/*
 * Raises one attribute of every hero in the current player's sequence once the battle begins. The
 * amount grows with level, and from level 5 the hero currently equipped gets an extra amount on
 * top. Enabling, disabling and heroes added during battle are all handled by the base class; only
 * the value formula and the start-of-battle loop are replaced here.
 */
using UnityEngine;
using System.Collections;

public class PassiveSkill_BoostAttack : PassiveSkill_BoostAttribute
{
    [Header("Boost Attack")]
    public int baseModValue = 5;
    public int modValueIncrement = 5;

    [Header("Lvl5+ More effect for equipped hero")]
    public bool moreEffectOnEquippedHero = false;
    public int extraEffectOnEquippedHero = 5;

    /// <summary>
    /// The amount rises linearly with level. With the defaults, level 1 gives 5 and level 3 gives 5
    /// + 2 × 5 = 15.
    /// </summary>
    protected override float ModifierValue { get { return baseModValue + (level - 1) * modValueIncrement; } }

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            if (level >= 5)
                moreEffectOnEquippedHero = true;
        }
    }

    protected override IEnumerator DelayActivate()
    {
        yield return new WaitUntil(() => BattleController.Instance.IsBattleBegan);

        HeroSequence heroSequence = GlobalGameController.Instance.CurrentPlayer.heroSequence;
        attributeModifier = attributeModifierData.Mod;
        for (int i = 0; i < heroSequence.heros.Count; i++)
        {
            Hero h = heroSequence.heros[i];

            attributeModifier.value = ModifierValue;
            if (moreEffectOnEquippedHero && h == GlobalGameController.Instance.CurrentPlayer.CurrentHero)
            {
                // With the defaults at level 5, the equipped hero gets 25 + 5 = 30 and the others
                // get 25. Heroes added later go through the base class's AddBuffToHero, which uses
                // ModifierValue with no extra.
                attributeModifier.value += extraEffectOnEquippedHero;
            }
            h.GetAttribute((int)attributeModifierData.attributeName).AddModifier(attributeModifier);

            #region FX

            if (fx_buff != null)
            {
                GameObject fx_buff_instance = Instantiate(fx_buff);
                h.MyGameObject.GetComponent<HeroLogic>().AddBuffFx(fx_buff_instance);
            }

            #endregion
        }
    }
}
