/*
 * Defines a component whose constructor and Awake are both empty.
 */
using UnityEngine;

public class ZombieRandomDirectionGroup : MonoBehaviour
{
	public ZombieRandomDirectionGroup()
	{
	}
	
	void Awake()
	{
	}
}
