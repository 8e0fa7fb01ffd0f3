/*
 * Destroys its own GameObject when a battle begins at a difficulty it is not enabled for. Each
 * battle-start event reads the controller's current difficulty and checks supportNormal or
 * suprortElite.
 */
using UnityEngine;

public class DifficultyAdapter : MonoBehaviour {
    public bool supportNormal = true;
    public bool suprortElite = false;

    private void OnEnable() 
    {
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
    }

    private void OnDisable() 
    {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
    }

    private void Init() 
    {
        switch(SingleInstance<BattleController>.Instance.CurrentDifficulty)
        {
            case LevelDifficulty.normal:
                if(!supportNormal)
                {
                    Destroy(this.gameObject);
                }
                break;
            // Solo and elite share suprortElite. A difficulty not listed here leaves the object in
            // place.
            case LevelDifficulty.solo:
            case LevelDifficulty.elite:
                if(!suprortElite)
                {
                    Destroy(this.gameObject);
                }
                break;
        }
    }

    private void BattleController_OnBattleBegan()
    {
        Init();
    }
}
