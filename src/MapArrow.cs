using UnityEngine;

/// <summary>
/// This holds only the width and length ratios and has no behaviour of its own.
/// </summary>
public class MapArrow : MonoBehaviour 
{
	public float widthRatio = 3.0f;
	public float lengthRatio = 0.25f;

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
