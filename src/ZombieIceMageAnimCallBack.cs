/*
 * Links the mage's model to its parent components: Awake finds the ranged attack and the spell
 * caster above it, and the cast-begin callback plays the caster's shield sound.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Attach to Zombie_iceMage model game object
/// </summary>
public class ZombieIceMageAnimCallback : ZombieAnimCallback
{


    private ZombieIceMageSpellCaster icemage_speller;



    protected override void Awake()
    {
        rangedAttack = transform.parent.GetComponent<BasicCharacterRangeAttack>();

        icemage_speller = transform.GetComponentInParent<ZombieIceMageSpellCaster>();

    }



    public void Zombie_IceMage_Cast_Begin()
    {
        icemage_speller.animationCastShieldBegin();
    }
}
