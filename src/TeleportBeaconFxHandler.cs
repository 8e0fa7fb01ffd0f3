using System.Collections;
using UnityEngine;

/// <summary>
/// The hole a teleport beacon leaves: it stays for its lifetime, then shrinks to a small size over
/// the shrink time and is put away.
/// </summary>
public class TeleportBeaconFxHandler : MonoBehaviour
{
    Vector3 initScale;
    bool scaleSaved;

    public void setLifetime(float lifetime, float smalltime, float smallSize)
    {
        if (!scaleSaved)
        {
            initScale = transform.localScale;
            scaleSaved = true;
        }
        transform.localScale = initScale;
        StopAllCoroutines();
        StartCoroutine(LifetimeCoroutine(lifetime, smalltime, smallSize));
    }

    IEnumerator LifetimeCoroutine(float lifetime, float smalltime, float smallSize)
    {
        yield return new WaitForSeconds(lifetime);
        for (float t = 0f; t < smalltime; t += Time.deltaTime)
        {
            transform.localScale = Vector3.Lerp(initScale, initScale * smallSize, t / smalltime);
            yield return null;
        }
        gameObject.SetActive(false);
    }
}
