/*
 * Knocks its object down for 5 seconds, with the collider left on, when it strikes something
 * handling NormalBounceLogic at 5 units per second or faster (squared speed 25).
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class KnockDownOnBounce : MonoBehaviour
{
	private Rigidbody m_RigidBody;

	private void Awake()
	{
		this.m_RigidBody = base.GetComponent<Rigidbody>();
	}

	private void OnDisable()
	{
		// Removes itself when disabled, so it acts only during one enabled spell.
		UnityEngine.Object.Destroy(this);
	}

	private void OnCollisionEnter(Collision col)
	{
		if (ExecuteEvents.CanHandleEvent<NormalBounceLogic>(col.collider.gameObject))
		{
			if (this.m_RigidBody != null)
			{
				if (this.m_RigidBody.velocity.sqrMagnitude >= 25f)
				{
					ExecuteEvents.Execute<IFaintable>(base.gameObject, null, delegate(IFaintable x, BaseEventData y)
					{
						x.FallDown(5f, false, true, FallDownAnimWay.random);
					});
				}
			}
		}
	}
}
