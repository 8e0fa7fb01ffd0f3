using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// This script is a flexible framework that can be used to
/// change what happens to a ball and the object it hits.
/// </summary>
public class BallHitModifier:IActive
{
	public string id;
	protected bool isActivated;

	/// <summary>
	/// The base version changes nothing and only returns whether the modifier is activated.
	/// </summary>
	public virtual bool ModifyBallHitEffect (GameObject hitObject, GameObject ball, Vector3 ballHitPosition)
	{
		if (!isActivated) {
			return false;
		} else {
			return true;
		}
	}
	public void SetActive(bool active) {
		isActivated = active;
	}
	public bool IsActivated {
		get {
			return isActivated;
		}
	}
}
