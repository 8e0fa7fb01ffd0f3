/*
 * Clown model's animation events, each passed to the HeroClownSpellCaster found in a parent. They
 * cover spell-pose sounds, turning toward and away from the ship, and skill execution.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HeroClownAnimCallback : HeroAnimCallback {

    private HeroClownSpellCaster clown;
	// Use this for initialization
	void Awake ()
    {
        clown = GetComponentInParent<HeroClownSpellCaster>();
    }

    /// <summary>
    /// Play which spell pose  
    /// </summary>
    public void OnSpellPoseReached(int id)
    {
        // Each call is null-checked because Awake may find no clown caster in the parents.
        if (clown != null)
        {
            clown.PlaySpellPoseSFX(id);
        }
    }

    /// <summary>
    /// Rotate towards the ship, trigger by animation
    /// </summary>
    public void OnRotateToShip()
    {
        if (clown != null)
        {
            clown.RotateToShip();
        }
    }

    /// <summary>
    /// Rotate away from ship, trigger by animation
    /// </summary>
    public void OnRotateBack()
    {
        if (clown != null)
        {
            clown.RotateBack();
        }
    }

    /// <summary>
    /// Triggers after the super ball clown transits from super ball to idle
    /// </summary>
    public void Hero_Clown_StartDance()
    {
        // Fires the dance animation
        ExecuteEvents.Execute<ISpellCaster>(transform.parent.gameObject, null,
            (_scaster, y) => _scaster.ExecuteSkill()
        );
    }

}
