/*
 * Plays a blinking warning effect as a coroutine, alternating a tinted, enlarged phase with an
 * untinted, shrunk phase. After each untinted phase it pauses for an interval that shrinks
 * geometrically down to minShineInterval. The tint goes through an IChangeColorMod on the same
 * object. Whenever the object is enabled, its scale is restored from the value cached in Awake.
 */
using UnityEngine;
using System.Collections;

public class PrepExplosionAnimation : MonoBehaviour
{
    public int duration = 3;

    public float animationDuration = 0.2f;

    public float interval = 0.2f;

    public float intervalDecayMultiplier = 0.8f;

    public float sizeChangeDifference = 0.1f;

    public float minShineInterval = 0.05f;

    public bool endless = false;

    public EffectableObjectColorMod explosionTintColorMod;

    float currentInterval = 0f;
    Vector3 initScale;

    void Awake()
    {
        this.initScale = this.transform.localScale;
    }

    void OnEnable()
    {
        this.transform.localScale = this.initScale;
    }

    public IEnumerator PlayAnimation(int _duration = -1)
    {
        // duration is in whole seconds. A positive argument overrides it, while zero or a negative
        // value keeps it.
        float remainingTime = duration;
        if (_duration > 0)
        {
            remainingTime = _duration;
        }

        bool showTint = true;
        IChangeColorMod changeColorMod = this.GetComponent<IChangeColorMod>();
        currentInterval = interval;

        // Only the x scale is read and the targets are uniform, so a non-uniform scale becomes
        // uniform while this runs.
        float initSize = this.transform.localScale.x;
        Vector3 targetSize = Vector3.one;

        // With endless set, the loop ends only when the coroutine is stopped, so the cleanup below
        // does not run.
        while (remainingTime > 0f || endless)
        {
            if (showTint)
            {
                if (changeColorMod != null)
                {
                    changeColorMod.PushColorChange(explosionTintColorMod);
                }

                if (sizeChangeDifference > 0f)
                {
                    targetSize = Vector3.one * (initSize * (1f + sizeChangeDifference));
                }
            }
            else
            {
                if (changeColorMod != null)
                {
                    changeColorMod.RemoveColorChange(explosionTintColorMod.name);
                }

                if (sizeChangeDifference > 0f)
                {
                    targetSize = Vector3.one * (initSize * (1f - sizeChangeDifference));
                }
            }

            float animationDurationTimer = animationDuration;
            // Play shine animation
            yield return new WaitUntil(() =>
                {
                    if (animationDurationTimer <= 0)
                    {
                        return true;
                    }
                    animationDurationTimer -= Time.deltaTime;
                    if (sizeChangeDifference > 0f)
                    {
                        // Eases toward the target rather than reaching it exactly, closing a 25 *
                        // deltaTime share of the gap each frame.
                        this.transform.localScale = Vector3.Lerp(this.transform.localScale, targetSize, 25 * Time.deltaTime);
                    }

                    return false;
                }
            );

            remainingTime -= animationDuration;
            // The interval decays after every phase, but waits happen only after untinted ones.
            // With interval 0.2 and a multiplier of 0.8, the waits are 0.128, then 0.082, then
            // 0.052, then 0.05.
            currentInterval *= intervalDecayMultiplier;
            currentInterval = Mathf.Max(minShineInterval, currentInterval);
            showTint = !showTint;

            if (showTint)
            {
                float intervalTimer = 0;
                while (intervalTimer < currentInterval)
                {
                    intervalTimer += Time.deltaTime;
                    yield return null;
                }
                remainingTime -= currentInterval;
            }
        }

        if (changeColorMod != null)
        {
            changeColorMod.ResetColorChange();
        }

        if (sizeChangeDifference > 0f)
        {
            this.transform.localScale = Vector3.one * initSize;
        }
    }

    public void SetInterval(float _shineInterval)
    {
        // Affects only a running animation, because PlayAnimation resets currentInterval to
        // interval when it starts.
        currentInterval = _shineInterval;
    }
}
