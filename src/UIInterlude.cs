using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The comic interlude shown over the game in the tutorials; fader is the black layer it fades.
/// </summary>
public class UIInterlude : MonoBehaviour
{
    public Graphic fader;
}
