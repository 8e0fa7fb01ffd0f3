/*
 * Coats a character in oil. On enemy-layer characters it adds a linear-multiplication speed
 * modifier set to initDegree, 0.5 by default. Unless the target is already burning, it also pushes
 * a dark tint with a grey rim. Die removes the tint by its name and takes the speed modifier back
 * off the stored character.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class BattleEffectOil : BattleEffect
{
    private Character targetCharacter;
    private AttributeModifier speedMod;

    private EffectableObjectColorMod colorMod;
    private RimProperty colorMod_rim;

    public BattleEffectOil(Character _sender) : base()
    {
        genes = BattleEffectGenre.speedMod;
        attribute.name = BattleEffectName.oil;
        attribute.element = ElementType.Nature;

        sender = _sender;

        param.initDegree = 0.5f;
        // A very long default duration, so the oil effectively lasts until something ends it.
        param.duration = 999;

        speedMod = new AttributeModifier(param.initDegree, AttributeModifierAlgorithmType.LinearMultiplication);

        // The name "OilColorMod" is the key Die uses to remove this tint.
        colorMod = new EffectableObjectColorMod("OilColorMod", true, new Color(0.2f, 0.2f, 0.2f, 1), false, Color.black);
        colorMod_rim = new RimProperty(true, Color.grey, 2f);
        colorMod.rim = colorMod_rim;
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);

        if (_target.CompareTag(GlobalSettings.tag_prop))
        {
            Die();
            return;
        }

        // The degree is re-read at Start, so a param.initDegree changed after construction is the
        // value applied.
        speedMod.SetValue(param.initDegree);

        if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
        {
            IAttributeContainerReference<Character> ac = target.GetComponent<IAttributeContainerReference<Character>>();
            if (ac != null)
            {
                targetCharacter = ac.GetClassInstance();
            }
            if (targetCharacter != null)
            {
                targetCharacter.GetAttribute(AttributeName.Speed).AddModifier(speedMod);
            }
        }

        // A burning target gets no oil tint, although Die still asks for removal by name. The
        // target is expected to have an IEffectable component.
        if (!target.GetComponent<IEffectable>().ContainsEffect(BattleEffectName.burn))
        {
            ExecuteEvents.Execute<IChangeColorMod>(target, null, (x, y) =>
            {
                x.PushColorChange(colorMod);
            });
        }

        timer = Duration;
    }


    public override void Die()
    {
        if (!isActive)
        {
            return;
        }

        if (target != null)
        {


            ExecuteEvents.Execute<IChangeColorMod>(target, null, (x, y) =>
            {
                x.RemoveColorChange(colorMod.name);
            });
        }

        if (targetCharacter != null)
        {
            targetCharacter.GetAttribute(AttributeName.Speed).RemoveModifier(speedMod);
        }
        base.Die();
    }

}
