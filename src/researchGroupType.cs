/// <summary>
/// Two research groups: weapons and the ship.
/// </summary>
public enum researchGroupType
{
    weapon,
    ship
}
