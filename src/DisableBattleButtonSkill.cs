/*
 * Hides the battle UI's skill button each time a battle begins while this component is enabled, by
 * listening to the static battle-start event.
 */
using UnityEngine;

public class DisableBattleButtonSkill : MonoBehaviour 
{
    private void OnEnable() 
    {
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
    }

    private void OnDisable() 
    {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
    }

    private void BattleController_OnBattleBegan() 
    {
        SingleInstance<BattleUILogic>.Instance.battleButtonSkill.gameObject.SetActive(false);
    }
}
