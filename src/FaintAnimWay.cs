/// <summary>
/// Faint animation variants: frozen, paralysis or ballify.
/// </summary>
public enum FaintAnimWay
{
    frozen,
    paralysis,
    ballify
}
