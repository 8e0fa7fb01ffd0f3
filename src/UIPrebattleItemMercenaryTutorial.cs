/*
 * Decides whether the generic prebattle-item tutorial runs for the mercenary item. It runs only on
 * an already finished level with id 8, once per save, and the test flag forces it on that level
 * every time.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPrebattleItemMercenaryTutorial : UIPrebattleItemTutorial<PrebattleItemMercenary>
{
	protected override bool RunTutorial (Player player)
	{
		if(Singleton<GlobalGameController>.Instance.currentLevelPointData.st != LevelStatus.hasFinished)
		{
			return false;
		}

        // With testAllTutorials set, the unlock and already-shown flags are ignored and
        // buyPbMencenary is never written, so the tutorial repeats.
        if(Singleton<GlobalGameController>.Instance.testAllTutorials)
        {
            return ( Singleton<GlobalGameController>.Instance.currentLevelPointData.id == 8) ;
        }
        
		if(player.currentSave.tutorialData.unlockPbMercenary &&
		   (!player.currentSave.tutorialData.buyPbMencenary) &&
		   Singleton<GlobalGameController>.Instance.currentLevelPointData.id == 8
		  )
		{
			player.currentSave.tutorialData.buyPbMencenary = true;
			return true;
		}

		return false;
	}

	protected override void CompleteTutorial ()
	{
		UIPreBattlePurchaseButtons.inPrebattlePurchaseTutorial = false;
	}



}
