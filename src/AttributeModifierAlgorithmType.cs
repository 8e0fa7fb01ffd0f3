/// <summary>
/// Three named ways an attribute modifier's value can be applied.
/// </summary>
public enum AttributeModifierAlgorithmType
{
    LinearMultiplication,
    Addition,
    Equal,
}
