/// <summary>
/// How hard a bounce object sends a ball back; 0 (no value) is the normal bounce.
/// </summary>
public enum BounceStrength
{
    High = 1
}
