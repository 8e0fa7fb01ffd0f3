/// <summary>
/// Default zones of a stage, in the stage's local space, used when it sets no override.
/// </summary>
public static class LevelZone
{
    public static readonly Rect2D ballZone = new Rect2D(11f, 1f, 22f, 37f);
    public static readonly Rect2D mainZone = new Rect2D(6f, -4f, 12f, 33f);
}
