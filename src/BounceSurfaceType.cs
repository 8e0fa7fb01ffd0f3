/// <summary>
/// Material of a bounce surface; 0 (no value) is the plain surface.
/// </summary>
public enum BounceSurfaceType
{
    WOODEN = 1
}
