using UnityEngine;

/// <summary>
/// A point of a stage's grid where a prop can stand: whether something stands on it, whether it is
/// unlocked yet (survival mode unlocks far points phase by phase), and which modes use it.
/// </summary>
public class StageCoordinatePoint : MonoBehaviour
{
    public enum State
    {
        empty,
        occupied
    }

    [System.Flags]
    public enum Mode
    {
        survival = 1
    }

    public State currentState = State.empty;
    public bool isUnlocked = true;
    public int unlockPhase;
    public Mode supportedMode = Mode.survival;
    public StageModeMask modeMask;

    public Vector3 position { get { return transform.position; } }

    public bool HasMode(StageModeMask mode)
    {
        return (modeMask & mode) != 0;
    }
}
