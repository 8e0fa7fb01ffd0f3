using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A gift box dropped in a scripted level: OnDrop lets it fall for dropTime seconds, then it opens,
/// tells OnGiftOpened and goes away.
/// </summary>
public class GatchaGift : MonoBehaviour
{
    public static event Action<object> OnGiftOpened;

    public float dropTime = 1f;

    public void OnDrop()
    {
        StartCoroutine(DropCoroutine());
    }

    private IEnumerator DropCoroutine()
    {
        yield return new WaitForSecondsRealtime(dropTime);
        if (OnGiftOpened != null)
        {
            OnGiftOpened(this);
        }
        Destroy(gameObject);
    }
}
