/// <summary>
/// Strength of a hit, weakest first: a hit makes a character recover only when it reaches the
/// character's hit defense.
/// </summary>
public enum HitDegree
{
    mid,
    heavy,
    super,
    missile_big
}
