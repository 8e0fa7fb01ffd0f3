using UnityEngine.EventSystems;

/// <summary>
/// Tints an object's renderers from a list of colour mods keyed by name.
/// </summary>
public interface IChangeColorMod : IEventSystemHandler
{
    void PushColorChange(EffectableObjectColorMod colorMod);
    void RemoveColorChange(string name);
    void ResetColorChange();
}
