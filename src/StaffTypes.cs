/// <summary>
/// The three staff kinds: normal, and the fire and ice ones.
/// </summary>
public enum StaffTypes
{
    normal,
    fire,
    ice
}
