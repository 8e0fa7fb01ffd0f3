using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// A battle's end, played on the battle scene of BattleFlowTests: the stages of a level, and the
/// result page's buttons.
/// </summary>
public partial class BattleFlowTests
{
    static void Kill(GameObject zombie)
    {
        ExecuteEvents.Execute<IDeath>(zombie, null, (x, y) => x.OnDeath(0, true));
    }

    [Fact]
    public void ATwoStageLevelMovesOnWhenTheFirstStagesZombiesDieAndIsWonWhenTheSecondsDo()
    {
        EnterBattle(LevelMode.normal, 2);
        LevelLogic first = battle.Stages[0], second = battle.Stages[1];
        Assert.Empty(second.alivedZombies);

        Kill(Assert.Single(first.alivedZombies));
        EngineHost.Step(900);
        Assert.Equal(1, battle.CurrentStageId);
        Assert.Equal(BattleController.State.inStage, battle.CurrentBattleState);

        Kill(Assert.Single(second.alivedZombies));
        EngineHost.Step(600);
        Assert.Equal(BattleController.Result.win, battle.CurrentBattleResult);
        Assert.True(ui.postBattlePanel.winTitle.activeInHierarchy);
    }
}
