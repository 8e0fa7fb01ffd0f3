using UnityEngine;

/// <summary>
/// Marks the trigger a tutorial shows around the target it points at.
/// </summary>
public class SpecificedTargetTrigger : MonoBehaviour
{
}
