/// <summary>
/// Area of an explosion and whether the targets inside are knocked down, for how long, and whether
/// ground surfaces (oil, water, ...) inside are cleared.
/// </summary>
[System.Serializable]
public struct ExplosionParameter
{
    public float radius;
    public bool disableTarget;
    public float disableTime;
    public bool canClearGroundSurface;
}
