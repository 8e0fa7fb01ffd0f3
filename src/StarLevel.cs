/// <summary>
/// Hero and zombie star grades; the value is the star count.
/// </summary>
public enum StarLevel
{
    one = 1
}
