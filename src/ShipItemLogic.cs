using UnityEngine;

/// <summary>
/// Base of the items mounted on the ship's item slots.
/// </summary>
public class ShipItemLogic : MonoBehaviour
{
}
