/// <summary>
/// Moments an item drop can be tied to: a hit or a death.
/// </summary>
public enum DropItemEventType
{
    onHit,
    onDeath
}
