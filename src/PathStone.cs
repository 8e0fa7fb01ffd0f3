/*
 * Grows a path stone from zero back to its starting scale after a delay.
 */
using System.Collections;
using UnityEngine;

public class PathStone : MonoBehaviour
{
	public PathStone()
	{
	}

	//dadurch kommt man immer zur "richtigen" skalierung:
	public IEnumerator ScaleUpWithDelay(float delay, float duration)
	{
		Vector3 finalScale = transform.localScale;
		transform.localScale = new Vector3(0, 0, 0);
		// The step is fixed once. Scale (1,1,1), duration 0.5 and a 0.016 s frame give about 0.055
		// of the remaining gap per frame, stopping within 0.1.
		float step = Vector3.Distance(transform.localScale, finalScale) / duration * Time.deltaTime;

		yield return new WaitForSeconds(delay);

		while (Vector3.Distance(transform.localScale, finalScale) > 0.1)
		{
			transform.localScale = Vector3.Lerp(transform.localScale, finalScale, step);
			yield return null;
		}
		transform.localScale = finalScale;

	}
}
