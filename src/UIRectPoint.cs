/// <summary>
/// A point of a UI rect; UIStatic.GetWorldPositionOfUIRect gives its world position.
/// </summary>
public enum UIRectPoint
{
    top
}
