/*
 * Once the battle begins, multiplies HighLevelAttack for every Water-element hero, and above level
 * 3 their HighLevelNumber too, with a buff effect on each. Disabling removes the modifiers from
 * the same heroes.
 */
using UnityEngine;
using System.Collections;

public class PassiveSkill_Charging : PassiveSkill
{

    public GameObject fx_buff;
    GameObject fx_buff_instance;

    /// <summary>
    /// With the defaults, level 2 gives an attack factor of 1.15. The magic factor is 1.15 at level
    /// 4 and 1.3 at level 5.
    /// </summary>
    float atkFactor { get { return (1.05f + 0.05f * (level)); } }
    float mgcFactor { get { return (1f + 0.15f * (level - 3)); } }

    AttributeModifier atkModifier;
    AttributeModifier mgcModifier;

    void OnEnable()
    {
        StartCoroutine(DelayStart());
    }

    void OnDisable()
    {
        foreach (Hero h in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
        {
            if (h.Element == ElementType.Water)
            {
                h.GetAttribute(CharacterAttributeName.HighLevelAttack).RemoveModifier(atkModifier);
                // This level check mirrors the one in DelayStart, since mgcModifier is created
                // only above level 3.
                if (level > 3)
                {
                    h.GetAttribute(CharacterAttributeName.HighLevelNumber).RemoveModifier(mgcModifier);
                }
            }
        }

        Destroy(fx_buff_instance);
    }

    IEnumerator DelayStart()
    {

        yield return new WaitUntil(() => BattleController.Instance.IsBattleBegan);

        // The factors are fixed from the level at battle start; later level changes do not alter
        // these modifiers.
        atkModifier = new AttributeModifier(atkFactor, AttributeModifierAlgorithmType.LinearMultiplication);
        if (level > 3)
        {
            mgcModifier = new AttributeModifier(mgcFactor, AttributeModifierAlgorithmType.LinearMultiplication);
        }


        foreach (Hero h in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
        {
            if (h.Element == ElementType.Water)
            {
                fx_buff_instance = Instantiate(fx_buff);
                h.MyGameObject.GetComponent<HeroLogic>().AddBuffFx(fx_buff_instance);

                h.GetAttribute(CharacterAttributeName.HighLevelAttack).AddModifier(atkModifier);
                if (level > 3)
                {
                    h.GetAttribute(CharacterAttributeName.HighLevelNumber).AddModifier(mgcModifier);
                }
            }
        }
    }
}
