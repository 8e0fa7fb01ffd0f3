using UnityEngine;

/// <summary>
/// Marks scenery of a stage that is shown only while the stage is the current one.
/// </summary>
public class HiddenObjectInNextLevel : MonoBehaviour
{
}
