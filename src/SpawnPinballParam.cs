using UnityEngine;

/// <summary>
/// What PinballPool.Spawn needs to make a ball: which ball, where, whose, and how it behaves.
/// </summary>
public class SpawnPinballParam
{
    public string name;
    public GameObject prefab;
    public Vector3 position;
    public Vector3 rotation;
    public Transform parent;
    public Character owner;
    public bool isClone;
    public bool isBallifyClone;
    public bool onGround;
    public bool symbiosisWithMainball;
    public bool dontDestroyOnDisappear;
}
