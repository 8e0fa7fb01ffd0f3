/*
 * Lowers the current player's max energy by a reserved amount through a single addition modifier.
 * The modifier is added on enable, removed on disable and sent again when the level changes.
 */
using UnityEngine;

public class PassiveSkill_ReserveMana : PassiveSkill
{
    protected AttributeModifier maxManaModifier;

    [Header("Reserve Mana")]
    public float baseReserveMana = 40;
    public float reserveManaIncrement = -1;

    protected float ReserveMana
    {
        get
        {
            // With the defaults, level 1 gives 40 and level 5 gives 36.
            return baseReserveMana + (level - 1) * reserveManaIncrement;
        }
    }

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            // Uses the modifier made in Awake, so the setter must not run before Awake.
            maxManaModifier.value = -ReserveMana;
            Singleton<GlobalGameController>.Instance.CurrentPlayer.AddMaxEnergyModifier(maxManaModifier);
        }
    }

    protected virtual void Awake()
    {
        // Stored as a negative addition so it lowers max energy.
        maxManaModifier = new AttributeModifier(-ReserveMana, AttributeModifierAlgorithmType.Addition);
    }

    protected virtual void OnEnable()
    {
        Singleton<GlobalGameController>.Instance.CurrentPlayer.AddMaxEnergyModifier(maxManaModifier);
    }

    protected virtual void OnDisable()
    {
        Singleton<GlobalGameController>.Instance.CurrentPlayer.RemoveMaxEnergyModifier(maxManaModifier);
    }
}
