namespace ZombieRollerz
{
    /// <summary>
    /// Something bought with a price in one currency.
    /// </summary>
    public interface IConsumable
    {
        ItemType Currency { get; set; }
        int Price { get; set; }
        bool IsAffordable { get; }
    }
}
