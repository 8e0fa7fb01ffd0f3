/*
 * Moves this object between two transforms, one leg per Trigger call. After each leg fromAToB
 * flips, so the next call goes the other way. BackAndForth starts a coroutine that keeps
 * triggering legs with a pause between them. isMoving stops legs from overlapping and lets that
 * loop wait for each leg to finish.
 */
using System.Collections;
using UnityEngine;

public class MoveBetweenPoints : MonoBehaviour
{
	[Header("Reference")]
	public Transform point_a;
	public Transform point_b;

	/// <summary>
	/// A nonzero override replaces duration for that direction only, and zero means duration is
	/// used. For example, duration 1 with overrideDurationAToB 0.5 gives a 0.5 s A-to-B leg and a 1
	/// s return.
	/// </summary>
	public float overrideDurationAToB;
	public float overrideDurationBToA;

	public bool isBackAndForth;

	public float overrideIntervalAToB;
	public float overrideIntervalBToA;

	public bool rotates;

	[Header("Variables")]
	[Tooltip("If the init direction is from a to b or from b to a")]
	public bool fromAToB = true;
	public float duration = 1f;
	public float backAndForthInterval = 1f;

	public float initialDelay = 1f;

	private bool isMoving, isBackAndForthRoutineRunning;
	private bool runBackAndForth;

	void Awake()
	{
		if (point_a == null || point_b == null)
		{
			this.enabled = false;  
			return;
		}

		transform.position = fromAToB ? point_a.position : point_b.position;
	}

	void OnDisable()
	{
		// Stopping coroutines mid-leg would leave both flags set and block Trigger and
		// BackAndForth, so they are cleared here.
		StopAllCoroutines();
		isMoving = false;
		isBackAndForthRoutineRunning = false;
	}

	public void Trigger()
	{
		if (isMoving)
			return;
		
		StartCoroutine(MoveCoroutine());
	}

	public void BackAndForth()
	{
		if (isBackAndForth && isBackAndForthRoutineRunning == false)
		{
			StartCoroutine(BackAndForthRoutine());
		}
	}

	public void stopBackAndForth()
	{
		runBackAndForth = false;	
	}

	IEnumerator BackAndForthRoutine()
	{
		isBackAndForthRoutineRunning = true;
		runBackAndForth = true;

		float timer = initialDelay;

		// After stopBackAndForth the loop keeps running until fromAToB is true again, so the
		// object ends at point_a rather than at point_b.
		while (runBackAndForth || fromAToB == false)
		{
			timer -= Time.deltaTime;
			if (timer <= 0f)
			{
				// Trigger runs MoveCoroutine up to its first yield at once, so isMoving is already
				// true when the wait below first checks it.
				Trigger();
				yield return new WaitUntil(() => {
					return isMoving == false;
				});

				// fromAToB has already flipped here, so this picks the pause before the next leg.
				// After an A-to-B leg it is false, and overrideIntervalBToA is used if it is
				// nonzero.
				if (overrideIntervalAToB != 0f && fromAToB)
				{
					timer = overrideIntervalAToB;
				}
				else if (overrideIntervalBToA != 0f && fromAToB == false)
				{
					timer = overrideIntervalBToA;
				}
				else
				{
					timer = backAndForthInterval;
				}
			}

			yield return null;
		}

		isBackAndForthRoutineRunning = false;
	}

	IEnumerator MoveCoroutine()
	{
		float timer = 0f;
		isMoving = true;

		float subDuration = duration;
		if (fromAToB && overrideDurationAToB != 0f)
		{
			subDuration = overrideDurationAToB;
		}

		if (fromAToB == false && overrideDurationBToA != 0f)
		{
			subDuration = overrideDurationBToA;
		}

		// The predicate runs every frame and does the animation itself. timer ends past
		// subDuration, but Lerp clamps t to 1, so the last frame lands exactly on the target.
		yield return new WaitUntil(() => {
			if (timer <= subDuration)
			{
				timer += Time.deltaTime;
				transform.position = Vector3.Lerp(fromAToB ? point_a.position : point_b.position, fromAToB ? point_b.position : point_a.position, timer / subDuration);

				if (rotates)
				{
					transform.rotation = Quaternion.Lerp(fromAToB ? point_a.rotation : point_b.rotation, fromAToB ? point_b.rotation : point_a.rotation, timer / subDuration);
				}
				return false;
			}
			else
			{
				return true;
			}
		});

		fromAToB = !fromAToB;
		isMoving = false;
	}
}
