using UnityEngine;

/// <summary>
/// Marks the animated sword models of a sword ball.
/// </summary>
public class SwordAnimCallback : MonoBehaviour
{
}
