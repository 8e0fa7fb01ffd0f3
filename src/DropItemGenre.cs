/// <summary>
/// Kinds of dropped item: coin, hp, energy or diamond.
/// </summary>
public enum DropItemGenre
{
    coin,
    hp,
    energy,
    diamond
}
