/// <summary>
/// Values 1 to 4 are the four elements of the cycle (random picks draw from them).
/// </summary>
public enum ElementType
{
    None,
    Water,
    Fire,
    Electricity,
    Nature,
    Neutral,
    Normal,
}
