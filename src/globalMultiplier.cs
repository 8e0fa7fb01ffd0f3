/// <summary>
/// Four drop values: coin and gem rates, item chance and amount.
/// </summary>
public enum globalMultiplier
{
    CoinDropRate,
    GemDropRate,
    ItemDropChance,
    ItemDropAmount
}
