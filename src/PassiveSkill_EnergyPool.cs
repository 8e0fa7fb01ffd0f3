/*
 * Once the battle has begun, raises the player's maximum energy by 5 + 5 * level, so 20 at level
 * 3. It does this through an additive modifier that is removed again on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PassiveSkill_EnergyPool : PassiveSkill {
    private AttributeModifier modifier;

    private int deltaEnergy {
        get {
            return 5 + 5 * level;
        }
    }

    // Use this for initialization
    void OnEnable () {
        StartCoroutine(DelayStart());
    }

    void OnDisable () {
        Singleton<GlobalGameController>.Instance.CurrentPlayer.RemoveMaxEnergyModifier(modifier);
    }

    IEnumerator DelayStart () {
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);

        modifier = new AttributeModifier(deltaEnergy, AttributeModifierAlgorithmType.Addition);
        Singleton<GlobalGameController>.Instance.CurrentPlayer.AddMaxEnergyModifier(modifier);
    }
}
