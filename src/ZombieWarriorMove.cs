/*
 * Makes the warrior count as moving for as long as its spell caster is casting, in addition to
 * ordinary movement.
 */
using UnityEngine;

[RequireComponent(typeof(ZombieWarriorSpellCaster))]
public class ZombieWarriorMove : BasicCharacterMove
{
    private ZombieWarriorSpellCaster warriorSpellCaster;

    protected override void Awake()
    {
        base.Awake();
        warriorSpellCaster = GetComponent<ZombieWarriorSpellCaster>();
    }
    public override bool IsMoving
    {
        get
        {
            return base.IsMoving || warriorSpellCaster.isCastingSpell;
        }
    }
}
