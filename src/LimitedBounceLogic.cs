/*
 * Extends NormalBounceLogic with a distance threshold and a helper that measures only the z
 * distance from the current stage.
 */
using UnityEngine;
public class LimitedBounceLogic : NormalBounceLogic
{
    public float minBounceDistanceFromLevelAnchor = 8f;

    float GetDistanceToLevelAnchor(Vector3 pos)
    {
        return Mathf.Abs(pos.z - SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z);
    }
}
