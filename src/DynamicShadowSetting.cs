/*
 * Ties the global shadow distance to the main camera's height above the ground. Each frame a
 * downward raycast measures the height and SmoothDamp filters it. The filtered height is then
 * mapped linearly from the minHeight–maxHeight range onto the minShadowDistance–maxShadowDistance
 * range.
 */
using UnityEngine;

public class DynamicShadowSetting : MonoBehaviour 
{
    Vector3 cameraRayDirection;

    [Tooltip("When the distance to terrain gets smaller than this the shadowDistance is at minimum")]
    public float minHeight = 2f;                    // At this height the shadowDistance is at minimum
    
    [Tooltip("The minimum shadowDistance in override mode")]
    public float minShadowDistance = 10f;

    [Tooltip("When the distance to terrain is higher than this the shadowDistance is at maximum")]
    public float maxHeight = 10f;                   // At this height the shadowDistance is at maximum
    
    [Tooltip("The maximum shadowDistance in override mode")]
    public float maxShadowDistance = 45f;
    
    private float smoothedHeight;
    
    [Tooltip("Time constant for shadow fade in seconds")]
    public float adaptTime = 0.1f;
    
    private float m_OriginalStrength = 1f;
    private float m_ChangeSpeed;

    private void OnEnable() 
    {
        smoothedHeight = maxHeight;
    }

    // Update is called once per frame
    public void Update () 
    {
            Ray ray = new Ray (Camera.main.transform.position, Vector3.down);
            RaycastHit hitInfo;

            // If no ground is hit within 99 units, the camera's world y is used as the height.
            float hitHeight = Camera.main.transform.position.y;
            
            if (Physics.Raycast (ray, out hitInfo, 99, GlobalSettings.groundLayer))
            { 
                hitHeight = hitInfo.distance;
            }
    
            // Differences of 1 unit or less are ignored, so small terrain bumps don't change the
            // shadow distance.
            if (Mathf.Abs(hitHeight - smoothedHeight) > 1f)
            {                
                smoothedHeight = Mathf.SmoothDamp (smoothedHeight, hitHeight, ref m_ChangeSpeed, adaptTime);
            }
    
            // InverseLerp clamps to 0–1. With the defaults, a smoothed height of 6 gives 0.5 and a
            // shadow distance of 27.5.
            float heightAmount = Mathf.InverseLerp (minHeight, maxHeight, smoothedHeight);
            QualitySettings.shadowDistance = Mathf.Lerp (minShadowDistance, maxShadowDistance, heightAmount);
    }
}
