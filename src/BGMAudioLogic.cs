using UnityEngine;

/// <summary>
/// The background music of a level.
/// </summary>
public class BGMAudioLogic : MonoBehaviour
{
    /// <summary>
    /// How the music changes to a level's track.
    /// </summary>
    public enum SwitchBGMStyle
    {
        instant,
        crossFade
    }
}
