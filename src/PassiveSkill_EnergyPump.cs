/*
 * Once the battle has begun, this adds one flat bonus modifier to the energy refill attribute of
 * every hero in the current player's sequence and starts the effect on the skill button's energy
 * panel. Disabling removes that same modifier object from each hero and stops the effect. The
 * bonus is fixed when the modifier is created, so a later level change does not alter a modifier
 * that is already applied.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PassiveSkill_EnergyPump : PassiveSkill
{
    private AttributeModifier energyRefillModifier;
    private float morepersec
    {
        get
        {
            // Level 1 gives 0.1 and level 5 gives 0.3.
            return 0.05f + 0.05f * level;
        }
    }
    EnergyPanel ep;
    void OnEnable()
    {
        StartCoroutine(delayStart());
    }

    void OnDisable()
    {
        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            hero.Attribute_EnergyRefill.RemoveModifier(energyRefillModifier);
        }
        if (ep != null)
        {
            ep.StopVfx();
        }
    }

    IEnumerator delayStart()
    {
        // Waiting for the battle to begin delays both the modifiers and the panel lookup until the
        // battle UI and hero sequence are in use.
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);

        energyRefillModifier = new AttributeModifier(morepersec, AttributeModifierAlgorithmType.Addition);

        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            hero.Attribute_EnergyRefill.AddModifier(energyRefillModifier);
        }

        ep = SingleInstance<BattleUILogic>.Instance.battleButtonSkill.GetComponentInChildren<EnergyPanel>();
        ep.PlayVfx();
    }
}
