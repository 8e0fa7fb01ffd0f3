/*
 * Gates the revive purchase tutorial with a chain of per-level early exits. After those, a
 * once-per-save check needs the item unlocked, at least one death and an unfinished level.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPrebattleItemReviveTutorial : UIPrebattleItemTutorial<PrebattleItemRevive>
{
    protected override bool RunTutorial (Player player)
	{
        if (Singleton<GlobalGameController>.Instance.currentLevelPointData.id == 4)
        {
            return false;
        }
        if (Singleton<GlobalGameController>.Instance.currentLevelPointData.id == 7 && !player.currentSave.tutorialData.finishedDialogTopics.Contains("c1_d31") )
        {
            return false;
        }

        // On level 8 the mercenary tutorial must have run first. That one needs a finished level
        // and this one an unfinished one, so they never fire on the same visit.
        if (Singleton<GlobalGameController>.Instance.currentLevelPointData.id == 8 && ! player.currentSave.tutorialData.buyPbMencenary)
        {
            return false;
        }

        // From here on, the level id is read from the prebattle panel's current level point, not
        // from GlobalGameController.
        if (SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.curLevelPoint.id == 10 && !player.currentSave.tutorialData.finishedDialogTopics.Contains("c1_d66"))
        {
            return false;
        }

        if (SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.curLevelPoint.id == 902 && ! player.currentSave.tutorialData.survival)
        {
            return false;
        }
        if (SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.curLevelPoint.id == 905)
        {
            if(!player.currentSave.tutorialData.weekly1 || !player.currentSave.tutorialData.weekly2)
            {
                return false;
            }
        }
        
		if(player.currentSave.tutorialData.unlockPbRevive &&
		   (!player.currentSave.tutorialData.buyPbRevive) &&
		   player.currentSave.basicData.deathCount >= 1 &&
		   Singleton<GlobalGameController>.Instance.currentLevelPointData.st != LevelStatus.hasFinished
		)
		{
			// The flag is set before returning true, which marks the tutorial as shown; later
			// visits skip it even if the player never taps the button.
			player.currentSave.tutorialData.buyPbRevive = true;
			return true;
		}

		return false;
	}

	protected override void CompleteTutorial ()
	{
		UIPreBattlePurchaseButtons.inPrebattlePurchaseTutorial = false;
	}
}
