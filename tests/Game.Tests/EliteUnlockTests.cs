using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Elite and solo: the prebattle banner of a finished level as the map opens it, and an elite win.
/// </summary>
public partial class MetaScreenTests
{
    [Fact]
    public void AFinishedLevelsBannerTurnsEliteFromLevel16AndOnceItsEliteIsWonSoloFrom20()
    {
        Player player = Boot();
        Overlay();
        MapCanvas canvas = Map();
        UI_CanvasOverlay overlay = new GameObject("overlay").AddComponent<UI_CanvasOverlay>();
        PrebattleLevel(player, overlay);
        LevelPointProgressData progress = player.currentSave.mapData.GetOrAddLevelProgressData(1, LevelStatus.hasFinished);
        progress.st = LevelStatus.hasFinished;
        // A hero's solo badge as its prefab is made.
        GameObject badge = overlay.PrebattlePanelScript.soloBadgeObject;
        badge.AddComponent<Image>();
        badge.AddComponent<UIToggleImageGreyScale>();
        badge.AddComponent<UI_TooltipHandler>();
        // The map opened again with the player that far, level 1's prebattle shown and its banner pressed.
        LevelDifficulty Press(int farthest)
        {
            player.currentSave.mapData.farthestLevelPointId = farthest;
            LevelPoint point = Point(new GameObject("map").AddComponent<Map>(), 1);
            point.DynamicLevelData.starRatingParameters.Init();
            point.DynamicLevelData.validHeros = new List<int>();
            point.DynamicLevelData.challengeDataList = new List<LevelChallengeData>();
            EngineHost.Step();
            canvas.ShowInformationPanel(point);
            overlay.PrebattlePanelScript.pressBanner();
            return point.DynamicLevelData.fixedDifficulty;
        }

        Assert.Equal(LevelDifficulty.normal, Press(15));
        Assert.Equal(LevelDifficulty.elite, Press(16));
        Assert.True(overlay.PrebattlePanelScript.EliteSkull.activeSelf);
        // Its elite not won yet, the next press goes back to normal.
        overlay.PrebattlePanelScript.pressBanner();
        Assert.Equal(LevelDifficulty.normal, UI_PrebattlePanelScript.currentDifficulty);
        // Its elite won.
        progress.e = 1;
        Assert.Equal(LevelDifficulty.elite, Press(20));
        overlay.PrebattlePanelScript.pressBanner();
        Assert.Equal(LevelDifficulty.solo, UI_PrebattlePanelScript.currentDifficulty);
    }
}

public partial class BattleFlowTests
{
    [Fact]
    public void AnEliteWinSetsTheLevelsEliteStarWhichASectionDoorCounts()
    {
        LevelPointProgressData progress = EnterBattle(difficulty: LevelDifficulty.elite);
        // The save's level 5, finished with a normal star; a door behind it asking for an elite star.
        player.currentSave.mapData.mapLevelProgressList.Add(progress);
        progress.st = LevelStatus.hasFinished;
        progress.n = 1;
        UI_SectionUnlockLogic unlockPanel = MetaScreenTests.Make<UI_SectionUnlockLogic>();
        new GameObject("overlay").AddComponent<UI_CanvasOverlay>().SectionUnlockLogic = unlockPanel;
        SectionDoor door = new GameObject("door").AddComponent<SectionDoor>();
        door.doorID = 1;
        door.previousLevelID = 5;
        door.gameObject.SendMessage("OnMouseUpAsButton");
        Assert.False(unlockPanel.unlockButton.gameObject.activeSelf);

        Kill(stage.alivedZombies[0]);
        EngineHost.Step(600);
        Assert.Equal(1, progress.e);
        door.gameObject.SendMessage("OnMouseUpAsButton");
        Assert.True(unlockPanel.unlockButton.gameObject.activeSelf);
    }
}
