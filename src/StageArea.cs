using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The grid of a stage: its child points, each at a whole number of gridSize steps from this
/// object along x and z.
/// </summary>
public class StageArea : MonoBehaviour
{
    public float gridSize = 1f;
    public List<StageCoordinatePoint> pointList = new List<StageCoordinatePoint>();

    readonly Dictionary<long, StageCoordinatePoint> grid = new Dictionary<long, StageCoordinatePoint>();

    static long Key(int x, int z)
    {
        return ((long)x << 32) ^ (uint)z;
    }

    void Awake()
    {
        pointList = new List<StageCoordinatePoint>(GetComponentsInChildren<StageCoordinatePoint>(true));
        grid.Clear();
        foreach (StageCoordinatePoint point in pointList)
        {
            Vector3 local = transform.InverseTransformPoint(point.transform.position);
            grid[Key(Mathf.RoundToInt(local.x / gridSize), Mathf.RoundToInt(local.z / gridSize))] = point;
        }
    }

    /// <summary>
    /// The grid coordinate nearest a world position; false when no point stands there.
    /// </summary>
    public bool GetCoordinatePointOfWorldPosition(Vector3 worldPosition, out IntVector2 coordinate)
    {
        Vector3 local = transform.InverseTransformPoint(worldPosition);
        coordinate = new IntVector2 { x = Mathf.RoundToInt(local.x / gridSize), z = Mathf.RoundToInt(local.z / gridSize) };
        return grid.ContainsKey(Key(coordinate.x, coordinate.z));
    }

    /// <summary>
    /// The point at a grid coordinate, or null.
    /// </summary>
    public StageCoordinatePoint GetCoordinatePoint(int x, int z)
    {
        StageCoordinatePoint point;
        return grid.TryGetValue(Key(x, z), out point) ? point : null;
    }
}
