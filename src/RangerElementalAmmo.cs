/*
 * Handles a projectile whose visuals and damage follow an element. SetElement copies the element
 * into the damage parameters. SetTier then decides whether element relations count and starts the
 * elemental trail effect, and it does this only from tier 2 when an element is set. On impact, the
 * element chooses the hit effect before the base hit logic runs. Because SetTier reads the stored
 * element, SetElement has to be called before SetTier for the elemental behaviour to apply.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class RangerElementalAmmo : GenericAmmo, IElemental
{
    protected Renderer m_Renderer;

    [Header("SFX")]
    public AudioClip sfx_travel;
    public AudioClip sfx_impact;
    [Header("elemental fxs")]
    public GameObject fx_fire;
    public GameObject fx_water;
    public GameObject fx_electricity;
    public GameObject fx_nature;

    public GameObject fx_hit_fire;
    public GameObject fx_hit_water;
    public GameObject fx_hit_electricity;
    public GameObject fx_hit_nature;

    protected GameObject current_fx;
    protected Dictionary<ElementType, GameObject> elementalHitFxDictionary;
    protected Dictionary<ElementType, GameObject> elementalFxDictionary;
    private ElementType element;

    protected override void Awake()
    {
        base.Awake();
        // The tables are built after base.Awake from the inspector fields, so every element key
        // has an entry, though an entry may be null if its field is unassigned.
        elementalHitFxDictionary = new Dictionary<ElementType, GameObject>
        {
            { ElementType.Fire, fx_hit_fire },
            { ElementType.Water, fx_hit_water},
            { ElementType.Electricity, fx_hit_electricity },
            { ElementType.Nature, fx_hit_nature },
        };
        elementalFxDictionary = new Dictionary<ElementType, GameObject>
        {
            { ElementType.Fire, fx_fire },
            { ElementType.Water, fx_water},
            { ElementType.Electricity, fx_electricity },
            { ElementType.Nature, fx_nature },
        };
    }

    /// <summary>
    /// Stops the given effect. At tier 2 or higher it then plays the trail for the element, which
    /// is looked up in the table. The lookup replaces only the local parameter and does not store
    /// anything in current_fx.
    /// </summary>
    void SetAmmoEffect(GameObject fx, int _tier, ElementType _element)
    {
        if (fx != null)
            fx.GetComponent<ParticleSystem>().Stop();
        if (_tier >= 2)
        {
            fx = elementalFxDictionary[_element];
            fx.GetComponent<ParticleSystem>().Play();
        }
    }

    public override void SetTier(int _tier)
    {
        base.SetTier(_tier);
        if (Tier >= 2 && element != ElementType.None)
        {
            SetAmmoEffect(current_fx, currentTier, element);
            // Element relations count only when both conditions hold. Below tier 2 or with no
            // element, the ammo does plain damage.
            damageParam.considerElementRelation = true;
        }
        else
        {
            damageParam.considerElementRelation = false;
        }
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_travel);
    }

    public override void OnHitTarget(GameObject target)
    {
        if (element != ElementType.None)
        {
            // ElementType.None is excluded because the table has no None key and the lookup would
            // throw.
            curHitFx = elementalHitFxDictionary[element];
        }
        else
        {
            curHitFx = hitFX;
        }
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_impact);
        base.OnHitTarget(target);
    }

    public ElementType GetElement()
    {
        return element;
    }

    public void SetElement(ElementType _element)
    {
        element = _element;
        damageParam.element = element;
    }
}
