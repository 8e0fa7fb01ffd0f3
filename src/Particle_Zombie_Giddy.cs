using UnityEngine;

public class Particle_Zombie_Giddy : MonoBehaviour {

    public int rotSpeed;
    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        // Turns rotSpeed degrees per second about the local up axis.
        this.transform.Rotate(Vector3.up, rotSpeed * Time.deltaTime);
	}
}
