/// <summary>
/// The side a dialog line is shown on; none keeps the speaker's side.
/// </summary>
public enum LeftRight
{
    none,
    left,
    right
}
