/*
 * Shows a plus or minus marker and cancels the parent's scale; a parent scaled 2 on x gives the
 * marker a local scale of 0.5.
 */
using UnityEngine;

public class ChainReactionHat : MonoBehaviour
{
    public GameObject minus;
    public GameObject plus;

    public void SetHat(bool positive)
    {
        float val = 1 / transform.parent.lossyScale.x;
        transform.localScale = new Vector3(val, val, val);

        if (positive)
        {
            plus.SetActive(true);
            minus.SetActive(false);
        }
        else
        {
            plus.SetActive(false);
            minus.SetActive(true);
        }
    }
}
