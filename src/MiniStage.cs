using UnityEngine;

/// <summary>
/// Marks a side area of a stage the camera moves over when the battle enters it.
/// </summary>
public class MiniStage : MonoBehaviour
{
}
