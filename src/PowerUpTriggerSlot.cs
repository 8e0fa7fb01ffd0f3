/*
 * Marks a spot with a tier range and an occupied flag. In the editor it draws a 0.5-radius sphere
 * colored by minTier: white for 0, yellow for 1, magenta for 2 and red otherwise.
 */
using UnityEngine;

public class PowerUpTriggerSlot : MonoBehaviour
{
    public int minTier = 0;
    public int maxTier = 2;
    public bool occupied { get; set; }

    public PowerUpTriggerSlot()
    {
    }

    void OnDrawGizmos()
    {
        if (minTier == 0)
        {
            Gizmos.color = Color.white;
        }
        else if (minTier == 1)
        {
            Gizmos.color = Color.yellow;
        }
        else if (minTier == 2)
        {
            Gizmos.color = Color.magenta;
        }
        else
        {
            Gizmos.color = Color.red;
        }
        Gizmos.DrawSphere(this.transform.position, 0.5f);
    }
}
