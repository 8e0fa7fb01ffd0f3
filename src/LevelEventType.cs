/// <summary>
/// Moments of a level's run, from start through battles to phase two.
/// </summary>
public enum LevelEventType
{
    OnStart,
    OnLevelStart,
    OnPlayerWinBattle,
    OnPlayerLoseBattle,
    OnLevelFinished,
    OnEnterPhase_2
}
