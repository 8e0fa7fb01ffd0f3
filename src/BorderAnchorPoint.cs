/*
 * Each anchor point links to the next one and stretches a wall object across the gap between them.
 * The wall is centred at the midpoint and rotated so its local X axis runs toward the next point.
 * While updateBorder is set, Update re-fits the wall every frame, so walls follow points that
 * move.
 */
using UnityEngine;

public class BorderAnchorPoint : MonoBehaviour
{
    private bool updateBorder_ = false;
    public BorderAnchorPoint next;
    public GameObject border;
    public bool connectToNext = true;
    private float borderHeight = 20f;

    public bool updateBorder { get => updateBorder_; set => updateBorder_ = value; }
    public Vector3 MidPoint
    {
        get
        {
            if (next != null)
            {
                Vector3 ret = 0.5f * (transform.position + next.transform.position);
                // The height is fixed at a quarter of borderHeight, 5 with the default of 20,
                // whatever heights the two points have.
                ret.y = borderHeight * 0.25f;
                return ret;
            }
            return Vector3.zero;
        }
    }

    private void Update()
    {
        if (updateBorder)
        {
            AdjustBorderTransform();
        }
    }

    public void AddBorder(GameObject instance)
    {
        border = instance;
        border.transform.SetParent(transform.parent);
        AdjustBorderTransform();
    }

    public void AdjustBorderTransform()
    {
        if (border == null || next == null)
        {
            return;
        }

        Vector3 forward;
        {
            Vector3 dir = next.transform.position - transform.position;
            forward = dir.normalized;
        }

        // World X is turned onto the segment direction, so X scale is the wall's length; for
        // example, points at x=0 and x=4 give an X scale of 4.5.
        Quaternion rot = Quaternion.FromToRotation(Vector3.right, forward);
        float dist = Vector3.Distance(next.transform.position, transform.position) + 0.5f; // make it longer to compoensate for corner break

        border.transform.position = MidPoint;
        border.transform.rotation = rot;
        border.transform.localScale = new Vector3(dist, borderHeight, 1f);
    }

    public void ClearBorder()
    {
        if (border == null)
        {
            return;
        }
    }
}
