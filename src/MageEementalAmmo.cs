/*
 * An ammo that takes one of four elements and uses it to pick its travel particle effect, its
 * travel and impact sounds, and its hit effect. Awake maps each element to its assets, SetElement
 * stores the choice, and SetActive(true) and SpawnHitFx look it up, so the element has to be set
 * before the ammo is activated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MageEementalAmmo : GenericAmmo, IElemental
{
    [Header("SFX")]
    private AudioClip sfx_travel;
    private AudioClip sfx_impact;

    public AudioClip sfx_fire_travel;
    public AudioClip sfx_water_travel;
    public AudioClip sfx_electricity_travel;
    public AudioClip sfx_nature_travel;

    public AudioClip sfx_fire_impact;
    public AudioClip sfx_water_impact;
    public AudioClip sfx_electricity_impact;
    public AudioClip sfx_nature_impact;

    [Header("elemental fxs")]
    public GameObject fx_fire;

    public GameObject fx_water;
    public GameObject fx_electricity;
    public GameObject fx_nature;

    public GameObject fx_hit_fire;
    public GameObject fx_hit_water;
    public GameObject fx_hit_electricity;
    public GameObject fx_hit_nature;

    protected Renderer m_Renderer;

    protected GameObject current_fx;
    /// <summary>
    /// Keyed only by Fire, Water, Electricity and Nature; looking up any other element throws
    /// KeyNotFoundException.
    /// </summary>
    protected Dictionary<ElementType, GameObject> elementalHitFxDictionary;
    protected Dictionary<ElementType, GameObject> elementalFxDictionary;
    protected Dictionary<ElementType, AudioClip> elementalTravelSfxDictionary;
    protected Dictionary<ElementType, AudioClip> elementalImpactSfxDictionary;

    private ElementType element;

    protected override void Awake()
    {
        base.Awake();
        elementalHitFxDictionary = new Dictionary<ElementType, GameObject>();
        elementalHitFxDictionary.Add(ElementType.Fire, fx_hit_fire);
        elementalHitFxDictionary.Add(ElementType.Water, fx_hit_water);
        elementalHitFxDictionary.Add(ElementType.Electricity, fx_hit_electricity);
        elementalHitFxDictionary.Add(ElementType.Nature, fx_hit_nature);

        elementalFxDictionary = new Dictionary<ElementType, GameObject>();
        elementalFxDictionary.Add(ElementType.Fire, fx_fire);
        elementalFxDictionary.Add(ElementType.Water, fx_water);
        elementalFxDictionary.Add(ElementType.Electricity, fx_electricity);
        elementalFxDictionary.Add(ElementType.Nature, fx_nature);

        elementalTravelSfxDictionary = new Dictionary<ElementType, AudioClip>();
        elementalTravelSfxDictionary.Add(ElementType.Fire, sfx_fire_travel);
        elementalTravelSfxDictionary.Add(ElementType.Water, sfx_water_travel);
        elementalTravelSfxDictionary.Add(ElementType.Electricity, sfx_electricity_travel);
        elementalTravelSfxDictionary.Add(ElementType.Nature, sfx_nature_travel);

        elementalImpactSfxDictionary = new Dictionary<ElementType, AudioClip>();
        elementalImpactSfxDictionary.Add(ElementType.Fire, sfx_fire_impact);
        elementalImpactSfxDictionary.Add(ElementType.Water, sfx_water_impact);
        elementalImpactSfxDictionary.Add(ElementType.Electricity, sfx_electricity_impact);
        elementalImpactSfxDictionary.Add(ElementType.Nature, sfx_nature_impact);
    }

    /// <summary>
    /// Stops the effect the ammo last played and plays this element's one. fx is passed by ref so
    /// current_fx then refers to the new effect, and the chosen sounds are stored for activation
    /// and impact.
    /// </summary>
    void SetAmmoEffect(ref GameObject fx, int _tier, ElementType _element)
    {
        if (fx != null)
        {
            fx.GetComponent<ParticleSystem>().Stop();
        }

        fx = elementalFxDictionary[_element];
        fx.GetComponent<ParticleSystem>().Play();

        sfx_travel = elementalTravelSfxDictionary[_element];
        sfx_impact = elementalImpactSfxDictionary[_element];
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);

        if (active)
        {
            // Clears any rotation left over from a previous use before the travel effect plays.
            transform.localRotation = Quaternion.identity;
            SetAmmoEffect(ref current_fx, currentTier, element);
            // Both the travel and impact sounds play on the shared environment audio source.
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_travel, false);
        }
    }

    protected override void SpawnHitFx(Vector3 position)
    {
        // Points the base class's hit effect at this element's one before the base spawns it.
        curHitFx = elementalHitFxDictionary[element];
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_impact, false);
        base.SpawnHitFx(position);
    }

    /// <summary>
    /// Exposes the element through IElemental for code that reads it from this object.
    /// </summary>
    public ElementType GetElement()
    {
        return element;
    }

    public void SetElement(ElementType _element)
    {
        element = _element;
    }
}
