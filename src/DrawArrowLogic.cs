using UnityEngine;

/// <summary>
/// Draws an arrow with gizmos: the shaft along direction and two head lines at angle degrees.
/// </summary>
public static class DrawArrowLogic
{
    public static void ForGizmo(Vector3 position, Vector3 direction, float headLength = 0.25f, float headAngle = 20f)
    {
        Gizmos.DrawLine(position, position + direction);
        Vector3 right = Quaternion.LookRotation(direction) * Quaternion.Euler(0f, 180f + headAngle, 0f) * Vector3.forward;
        Vector3 left = Quaternion.LookRotation(direction) * Quaternion.Euler(0f, 180f - headAngle, 0f) * Vector3.forward;
        Gizmos.DrawLine(position + direction, position + direction + right * headLength);
        Gizmos.DrawLine(position + direction, position + direction + left * headLength);
    }
}
