using UnityEngine;

/// <summary>
/// A group of slots, its child transforms, that zombies of a group take their places in.
/// </summary>
public class CoordinatesGroup : MonoBehaviour
{
}
