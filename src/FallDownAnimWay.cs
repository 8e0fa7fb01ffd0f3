/// <summary>
/// Fall-down animation choice: a random one, backward or forward.
/// </summary>
public enum FallDownAnimWay
{
    random,
    back,
    front
}
