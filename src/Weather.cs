/// <summary>
/// Two weather values, sunny as 0 and rainy as 1, in declaration order.
/// </summary>
public enum Weather
{
    sunny,
    rainy
}
