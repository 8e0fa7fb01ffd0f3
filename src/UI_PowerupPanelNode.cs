using System;
using System.Collections.Generic;
using UnityEngine;
using ZombieRollerz;

/// <summary>
/// A node of the power-up panel: upgrading it spends its tier's stones, raises its power-up's tier
/// and keeps it in the save's upgrades, and every item showing power-ups redraws on onNodeUpgraded.
/// </summary>
public class UI_PowerupPanelNode : MonoBehaviour
{
    public static event Action onNodeUpgraded;

    public PowerupMetaData myPMD;

    public void Upgrade()
    {
        if (myPMD == null || !myPMD.canBeUpgraded())
            return;
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        if (!player.RemoveItem(PowerupStone.getStone(myPMD.genre, myPMD.tier).ItemId, PowerupStone.totalStonesNeededToNextLevel(myPMD.tier)))
            return;
        myPMD.tier++;
        Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(new Dictionary<string, string> { { "upgrades", JsonUtility.ToJson(player.currentSave.upData) } });
        if (onNodeUpgraded != null)
            onNodeUpgraded();
    }
}
