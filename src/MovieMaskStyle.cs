/// <summary>
/// Size of the black movie bars shown while the battle is in a cinematic.
/// </summary>
public enum MovieMaskStyle
{
    normal,
    large
}
