/// <summary>
/// Four relation values; none is 0, so it is the default.
/// </summary>
public enum Relation
{
    none,
    strong,
    weak,
    neutral,
}
