/*
 * Shakes the attached transform once doShake is set, then restores its pose. Update consumes the
 * request when no shake is running, and LateUpdate runs Swing or SphereShake each frame. Both
 * decay intensity by shakeDecay per unscaled second until it is no longer positive, when
 * ResetShake snaps back to the stored origin and reloads the set values. Unscaled time keeps the
 * shake going even when timeScale is zero.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public enum ShakeType
    {
        Swing,
        SphereShake
    };

    public ShakeType shakeType;
    public float shakeSpeed;
    public float setshakeDecay;
    public float setshakeIntensity;

    public bool doShake;
    public bool lockTranslation;
    public bool lockTranslationZ;
    public bool lockRotation;
    public bool lockRotationZ;

    private Quaternion originRotation;
    private Quaternion randomRotation;

    private Vector3 originPosition;
    private Vector3 randomPosition;
    private Vector3 shakeDirection;

    private float shakeDecay;
    private float shakeIntensity;

    private float shakeTimer;
    private float timeInterval = 1f / 60f;

    private bool isShake = false;
    private bool randomFlag;


    void Start()
    {
        // Start overrides the inspector lock flags: Z translation and Z rotation are locked and
        // the rest unlocked. The random targets picked here are replaced when a shake begins.
        isShake = false;
        lockTranslation = false;
        lockTranslationZ = true;
        lockRotation = false;
        lockRotationZ = true;
        randomFlag = true;

        shakeTimer = 0f;
        shakeDecay = setshakeDecay;
        shakeIntensity = setshakeIntensity;
        shakeDirection = new Vector3(2f, 0f, 0f);

        originPosition = transform.position;
        originRotation = transform.rotation;

        Vector3 random = Random.insideUnitSphere * shakeIntensity * 5f * timeInterval; ;
        randomPosition = originPosition + random;

        if (lockTranslationZ == true)
            randomPosition = new Vector3(randomPosition.x, randomPosition.y, originPosition.z);

        randomRotation = new Quaternion(
        originRotation.x + Random.Range(-shakeIntensity, shakeIntensity) * timeInterval,
        originRotation.y + Random.Range(-shakeIntensity, shakeIntensity) * timeInterval,
        originRotation.z + Random.Range(-shakeIntensity, shakeIntensity) * timeInterval,
        originRotation.w + Random.Range(-shakeIntensity, shakeIntensity) * timeInterval);
    }

    void Update()
    {
        if (doShake && !isShake)
        {
            // A request made while a shake runs stays pending and starts a new shake on the first
            // Update after the reset.
            doShake = false;

            shakeDecay = setshakeDecay;
            shakeIntensity = setshakeIntensity;

            randomFlag = true;
            SphereShakeGetRandomValue();
            isShake = true;
        }
    }

    void LateUpdate()
    {
        if (isShake)
        {
            switch (shakeType)
            {
                case ShakeType.Swing:
                    {
                        Swing();
                        break;
                    }
                case ShakeType.SphereShake:
                    {
                        SphereShake();
                        break;
                    }
            }
        }
    }

    void Swing()
    {
        if (shakeIntensity > 0)
        {
            if (!lockTranslation)
            {
                // Each frame moves along X by twice the current intensity and then reverses
                // direction, so consecutive frames land on alternate sides.
                transform.position += shakeIntensity * shakeDirection;
                shakeDirection *= -1;
            }

            shakeIntensity -= shakeDecay * Time.unscaledDeltaTime;
        }
        else
        {
            ResetShake();
        }
    }

    void SphereShake()
    {
        if (shakeIntensity > 0)
        {
            // A leg ends once shakeTimer times shakeSpeed passes 1, and the timer grows by dt
            // times 2/60. At 60 fps that is about 0.00056 per frame, so with shakeSpeed 100 a leg
            // lasts about 18 frames.
            if (shakeTimer * shakeSpeed > 1)
            {
                shakeTimer = 0;
                SphereShakeGetRandomValue();
            }
            else
            {
                if (!lockTranslation)
                {
                    if (lockTranslationZ == true)
                        randomPosition = new Vector3(randomPosition.x, randomPosition.y, originPosition.z);

                    // The offset from the current position makes the final position equal the
                    // lerped point between origin and target.
                    Vector3 translateOffset = Vector3.Lerp(originPosition, randomPosition, shakeTimer * shakeSpeed) - transform.position;
                    transform.position += translateOffset;
                }

                if (!lockRotation)
                {
                    if (lockRotationZ == true)
                        randomRotation.eulerAngles = new Vector3(randomRotation.eulerAngles.x, randomRotation.eulerAngles.y, originRotation.eulerAngles.z);

                    transform.rotation = Quaternion.Lerp(originRotation, randomRotation, shakeTimer * shakeSpeed);
                }

                shakeTimer += Time.unscaledDeltaTime * timeInterval * 2;
            }

            shakeIntensity -= shakeDecay * Time.unscaledDeltaTime;
        }
        else
        {
            ResetShake();
        }
    }

    void ResetShake()
    {
        transform.rotation = originRotation;
        transform.position = originPosition;
        isShake = false;
        shakeTimer = 0f;
        shakeDecay = setshakeDecay;
        shakeIntensity = setshakeIntensity;
    }

    /// <summary>
    /// Calls alternate. On one call a random target is picked within a sphere of radius
    /// intensity/60; when a shake starts, the current pose first becomes the origin. On the next,
    /// the target is mirrored through the origin (2*origin - target) and the rotation inverted, so
    /// the following leg swings to the opposite side.
    /// </summary>
    void SphereShakeGetRandomValue()
    {
        bool offsetflag = true;

        if (randomFlag == true)
        {
            if (!isShake)
            {
                originRotation = transform.rotation;
                originPosition = transform.position;
            }

            Vector3 randomOffset = Random.insideUnitSphere * shakeIntensity * timeInterval;
            randomPosition = originPosition + randomOffset;

            randomRotation = new Quaternion(
             originRotation.x + Random.Range(-shakeIntensity, shakeIntensity) * 0.5f * timeInterval,
             originRotation.y + Random.Range(-shakeIntensity, shakeIntensity) * 0.5f * timeInterval,
             originRotation.z + Random.Range(-shakeIntensity, shakeIntensity) * 0.5f * timeInterval,
             originRotation.w + Random.Range(-shakeIntensity, shakeIntensity) * 0.5f * timeInterval);
        }
        else
        {
            randomPosition = -randomPosition + (2 * originPosition);
            randomRotation = Quaternion.Inverse(randomRotation);
        }

        // XOR with true flips the flag on every call.
        randomFlag = randomFlag ^ offsetflag;
    }
}
