/// <summary>
/// The easing of MoveToAnimation, RotateAnimation and ScaleToAnimation.
/// </summary>
public enum EaseType
{
    none,
    easeOutQuad,
    easeInOutQuad,
    easeInOutExpo
}
