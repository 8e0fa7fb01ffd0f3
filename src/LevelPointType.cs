/// <summary>
/// Kind of a level point on the map: puzzle or hero.
/// </summary>
public enum LevelPointType
{
    Puzzle,
    Hero
}
