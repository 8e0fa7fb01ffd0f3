using UnityEngine;

/// <summary>
/// A zone on the ground plane. It runs from left toward -x over width and from bottom toward -z
/// over height: Rect2D(6, -4, 12, 33) covers x -6..6 and z -37..-4.
/// </summary>
[System.Serializable]
public struct Rect2D
{
    public float left;
    public float bottom;
    public float width;
    public float height;

    public Rect2D(float left, float bottom, float width, float height)
    {
        this.left = left;
        this.bottom = bottom;
        this.width = width;
        this.height = height;
    }

    public Vector3 leftBottomPoint { get { return new Vector3(left, 0f, bottom); } }
    public Vector3 leftTopPoint { get { return new Vector3(left, 0f, bottom - height); } }
    public Vector3 RightTopPoint { get { return new Vector3(left - width, 0f, bottom - height); } }
    public Vector3 RightBottomPoint { get { return new Vector3(left - width, 0f, bottom); } }

    /// <summary>
    /// The zone given in the local space of a transform, moved into world space.
    /// </summary>
    public static Rect2D GetTransformedRect(Rect2D rect, Transform transform)
    {
        Vector3 corner = transform.TransformPoint(rect.leftBottomPoint);
        return new Rect2D(corner.x, corner.z, rect.width, rect.height);
    }

    public static bool ContainsPosition(Rect2D rect, Vector3 position)
    {
        return position.x <= rect.left && position.x >= rect.left - rect.width
            && position.z <= rect.bottom && position.z >= rect.bottom - rect.height;
    }

    /// <summary>
    /// A random ground point at least borderGap inside the zone, with z no greater than maxZ.
    /// </summary>
    public static Vector3 GetRandomLocation(Rect2D rect, float borderGap = 0f, float maxZ = float.MaxValue)
    {
        float x = Random.Range(rect.left - rect.width + borderGap, rect.left - borderGap);
        float z = Random.Range(rect.bottom - rect.height + borderGap, Mathf.Min(rect.bottom - borderGap, maxZ));
        return new Vector3(x, 0f, z);
    }

    /// <summary>
    /// Moves the point onto the zone shrunk by margin on every side; y is kept.
    /// </summary>
    public static void ClampVector3(ref Vector3 position, Rect2D rect, float margin = 0f)
    {
        position.x = Mathf.Clamp(position.x, rect.left - rect.width + margin, rect.left - margin);
        position.z = Mathf.Clamp(position.z, rect.bottom - rect.height + margin, rect.bottom - margin);
    }
}
