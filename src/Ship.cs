/*
 * A map component with no fields or behaviour beyond its constructor.
 */
using UnityEngine;

public class Ship : MonoBehaviour
{
	public Ship()
	{
	}
}
