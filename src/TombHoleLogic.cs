using System.Collections;
using UnityEngine;

/// <summary>
/// The hole a character digs in or climbs out of: sized to the character, it opens and closes
/// over changeTime seconds and is put away once closed.
/// </summary>
public class TombHoleLogic : MonoBehaviour
{
    public float changeTime = 0.5f;

    Vector3 size = Vector3.one;

    /// <summary>
    /// Matches the hole to the character's ground size.
    /// </summary>
    public void SetSize(Transform character)
    {
        Vector3 scale = character.lossyScale;
        size = new Vector3(scale.x, 1f, scale.z);
    }

    public void Expand()
    {
        StopAllCoroutines();
        StartCoroutine(ScaleCoroutine(Vector3.zero, size, false));
    }

    public void Shrink()
    {
        StopAllCoroutines();
        StartCoroutine(ScaleCoroutine(transform.localScale, Vector3.zero, true));
    }

    IEnumerator ScaleCoroutine(Vector3 from, Vector3 to, bool putAway)
    {
        for (float t = 0f; t < changeTime; t += Time.deltaTime)
        {
            transform.localScale = Vector3.Lerp(from, to, t / changeTime);
            yield return null;
        }
        transform.localScale = to;
        if (putAway)
            gameObject.SetActive(false);
    }
}
