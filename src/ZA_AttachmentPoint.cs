/*
 * Draws a Scene-view marker: a red line one unit down, and a white triangle flag running one unit
 * up that points half a unit toward local left.
 */
using UnityEngine;

public class ZA_AttachmentPoint : MonoBehaviour {

	void OnDrawGizmos(){
		// Down
		Gizmos.color = Color.red;
		Gizmos.DrawLine (transform.position, transform.position - transform.up);
		// Up
		Gizmos.color = Color.white;
		Gizmos.DrawLine (transform.position, transform.position + transform.up);
		Gizmos.DrawLine (transform.position, transform.position - transform.right/2 + transform.up/2);
		Gizmos.DrawLine (transform.position + transform.up, transform.position - transform.right/2 + transform.up/2);
	}

}
