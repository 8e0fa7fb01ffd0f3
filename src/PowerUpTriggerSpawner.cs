/*
 * An empty component type that has only a parameterless constructor.
 */
using UnityEngine;

public class PowerUpTriggerSpawner : MonoBehaviour
{
    public PowerUpTriggerSpawner() { }
}
