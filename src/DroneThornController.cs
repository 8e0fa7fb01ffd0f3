/*
 * An empty component with no fields or methods; it only marks an object.
 */
using UnityEngine;

public class DroneThornController : MonoBehaviour {
}
