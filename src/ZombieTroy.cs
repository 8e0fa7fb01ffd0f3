using UnityEngine;

/// <summary>
/// Marks a zombie siege engine: statues and blackholes treat it apart from plain zombies.
/// </summary>
public class ZombieTroy : MonoBehaviour
{
}
