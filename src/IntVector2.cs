using UnityEngine;

/// <summary>
/// A cell on the ground grid of a stage (x across, z along).
/// </summary>
[System.Serializable]
public struct IntVector2
{
    public int x;
    public int z;

    public Vector3 ToVector3()
    {
        return new Vector3(x, 0f, z);
    }
}
