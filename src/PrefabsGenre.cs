/// <summary>
/// The Resources folder a prefab sits in.
/// </summary>
public enum PrefabsGenre
{
    Particles,
    Items,
    UI,
    Prop
}
