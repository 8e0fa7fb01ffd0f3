using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// An area of the world map; the map camera entering it starts its transition (lighting, music,
/// ...) set up in onTransition.
/// </summary>
public class MapZone : MonoBehaviour
{
    public UnityEvent onTransition = new UnityEvent();

    public void beginTransition()
    {
        onTransition.Invoke();
    }
}
