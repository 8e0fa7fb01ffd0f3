using UnityEngine;

/// <summary>
/// Draws the arc a shot from the cannon will follow, from this object's position along its
/// forward direction, down to the ground.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class ProjectileLogic : MonoBehaviour
{
    public int maxPointNum = 30;
    public float timeStep = 0.05f;

    LineRenderer line;
    Vector3[] points;

    void Awake()
    {
        line = GetComponent<LineRenderer>();
        points = new Vector3[maxPointNum];
    }

    public void UpdateProjectile(float startSpeed, Vector3 gravity)
    {
        Vector3 start = transform.position;
        Vector3 velocity = transform.forward * startSpeed;
        int count = 0;
        for (; count < maxPointNum; count++)
        {
            float t = count * timeStep;
            points[count] = start + velocity * t + 0.5f * gravity * t * t;
            if (points[count].y < 0f)
            {
                count++;
                break;
            }
        }
        line.positionCount = count;
        line.SetPositions(points);
    }
}
