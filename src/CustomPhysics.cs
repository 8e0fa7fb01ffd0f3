using UnityEngine;

public static class CustomPhysics
{
    /// <summary>
    /// The point of the collider's bounds nearest to the position.
    /// </summary>
    public static Vector3 GetClosetPointOnCollider(Collider collider, Vector3 position)
    {
        return collider.ClosestPointOnBounds(position);
    }
}
