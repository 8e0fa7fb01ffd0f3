/*
 * A drone subclass that adds only references to its normal and fever particle objects.
 */
using UnityEngine;

public class DroneThorn : Drone {

    public GameObject normalParticles;
    public GameObject feverParticles;
}
