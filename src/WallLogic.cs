using System;
using UnityEngine;

/// <summary>
/// Marks the wall of a stage; a stage without one gets the empty wall. The ship running into it
/// on its way to the stage raises OnCastleWallHitByShip.
/// </summary>
public class WallLogic : MonoBehaviour
{
    public static event Action<WallLogic> OnCastleWallHitByShip;

    void OnTriggerEnter(Collider other)
    {
        if (OnCastleWallHitByShip != null && other.GetComponentInParent<ShipLogic>() != null)
        {
            OnCastleWallHitByShip(this);
        }
    }
}
