using UnityEngine;

/// <summary>
/// Marks the wall of a stage; a stage without one gets the empty wall.
/// </summary>
public class WallLogic : MonoBehaviour
{
}
