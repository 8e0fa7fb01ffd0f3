using UnityEngine;

/// <summary>
/// Looks ahead of its character for obstacles while enabled.
/// </summary>
public class ObstacleDetector : MonoBehaviour
{
    public float detectDistance = 1.5f;
    public float detectHeight = 0.5f;
    public LayerMask obstacleLayer;

    public bool obstacleAhead { get; private set; }

    void OnDisable()
    {
        obstacleAhead = false;
    }

    void Update()
    {
        obstacleAhead = Physics.Raycast(transform.position + Vector3.up * detectHeight, transform.forward, detectDistance, obstacleLayer);
    }
}
