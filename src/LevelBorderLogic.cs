/*
 * Draws an editor-only gizmo line from x -20 to x 20 at y 0, at this object's z position.
 */
using UnityEngine;

public class LevelBorderLogic : MonoBehaviour 
{
    void Start () 
    {

    }

    void Update()
    {

    }

	void OnDrawGizmos()
    {
        Gizmos.DrawLine(new Vector3(-20, 0, transform.position.z), new Vector3(20, 0, transform.position.z));
    }
}
