/*
 * A map component whose Start and Update methods do nothing.
 */
using UnityEngine;

public class PathGroup : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{

	}
}
