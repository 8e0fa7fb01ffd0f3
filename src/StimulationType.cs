/// <summary>
/// What a stimulator asks a zombie to do: nothing, attack the sender, or move to it.
/// </summary>
public enum StimulationType
{
    None,
    Attack,
    MoveTo,
}
