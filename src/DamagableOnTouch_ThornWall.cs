/*
 * Extends the touch zone so that each spawned hit FX also animates the wall's thorns. spawnFX
 * picks the one or two children of modelGroup nearest the target and runs extendThorn on each.
 * That coroutine stretches the thorn along its local Y axis and back, and the stab sound plays at
 * the peak.
 */
using UnityEngine;
using System.Collections;

public class DamagableOnTouch_ThornWall : DamagableOnTouch_Ext
{
    public Transform modelGroup;
    Transform nearestChild;
    Transform secondNearestChild;
    public AudioClip audio_thornStab;

    protected override void spawnFX(GameObject target)
    {
        base.spawnFX(target);
        // Reset on every hit so the search starts fresh for each target.
        nearestChild = null;
        secondNearestChild = null;

        foreach (Transform child in modelGroup)
        {
            if (nearestChild == null)
            {
                nearestChild = child;
            }
            else
            {
                // Because the test is >=, the later child in the hierarchy wins when distances are
                // equal.
                if ((target.transform.position - nearestChild.transform.position).magnitude >=
                    (target.transform.position - child.transform.position).magnitude)
                {
                    nearestChild = child;
                }
            }
        }

        // The second pass skips the nearest; with one child secondNearestChild stays null and only
        // one thorn moves, and with no children none does.
        foreach (Transform child in modelGroup)
        {
            if (child != nearestChild)
            {
                if (secondNearestChild == null)
                {
                    secondNearestChild = child;
                }
                else
                {
                    if ((target.transform.position - secondNearestChild.transform.position).magnitude >=
                        (target.transform.position - child.transform.position).magnitude)
                    {
                        secondNearestChild = child;
                    }
                }
            }
        }

        if (nearestChild != null)
        {
            StartCoroutine(extendThorn(nearestChild.gameObject));
        }
        if (secondNearestChild != null)
        {
            StartCoroutine(extendThorn(secondNearestChild.gameObject));
        }
    }

    System.Collections.IEnumerator extendThorn(GameObject obj)
    {

        float extendTime = 0.1f;
        float retractTime = 0.1f;
        float extendDistance = 5;
        // Y is stretched to extendDistance while X and Z narrow slightly.
        Vector3 newScale = new Vector3(0.85f, extendDistance, 0.85f);

        float timer = 0;
        while (timer < extendTime)
        {
            // e.g. halfway through, at timer 0.05, the scale is (0.925, 3, 0.925).
            obj.transform.localScale = Vector3.Lerp(Vector3.one, newScale, timer / extendTime);
            timer += Time.deltaTime;
            yield return null;
        }

        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_thornStab, false);

        timer = 0;
        while (timer < retractTime)
        {
            obj.transform.localScale = Vector3.Lerp(newScale, Vector3.one, timer / extendTime);
            timer += Time.deltaTime;
            yield return null;
        }

        // The loops stop before the lerp reaches its end, so the scale is set back to exactly one.
        obj.transform.localScale = Vector3.one;
    }
}
