using System;
using UnityEngine;

/// <summary>
/// A node of the power-up panel: upgrading it raises its power-up's tier, and every item showing
/// power-ups redraws on onNodeUpgraded.
/// </summary>
public class UI_PowerupPanelNode : MonoBehaviour
{
    public static event Action onNodeUpgraded;

    public PowerupMetaData myPMD;

    public void Upgrade()
    {
        if (myPMD == null || !myPMD.canBeUpgraded())
            return;
        myPMD.tier++;
        if (onNodeUpgraded != null)
            onNodeUpgraded();
    }
}
