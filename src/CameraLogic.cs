using System.Collections;
using UnityEngine;

/// <summary>
/// Moves the battle camera: forward while the cannon aims, back afterwards, onto a target it is
/// asked to focus on and back from it.
/// </summary>
public class CameraLogic : MonoBehaviour
{
    /// <summary>
    /// Local offset of the camera while the cannon is forward.
    /// </summary>
    public Vector3 forwardOffset = new Vector3(0f, -2f, -4f);
    /// <summary>
    /// Offset from a focused target to the camera.
    /// </summary>
    public Vector3 focusOffset = new Vector3(0f, 12f, 10f);
    public float transitionTime = 0.5f;

    Vector3 initLocalPosition;
    Vector3 positionBeforeFocus;
    float focusMoveTime;
    bool inTransition;
    Coroutine moveCoroutine;

    public bool InTransition { get { return inTransition; } }

    void Awake()
    {
        initLocalPosition = transform.localPosition;
    }

    /// <summary>
    /// Moves the camera to a world position over time seconds of unscaled time.
    /// </summary>
    public void MoveTo(Vector3 position, float time)
    {
        if (moveCoroutine != null)
            StopCoroutine(moveCoroutine);
        moveCoroutine = StartCoroutine(MoveCoroutine(position, time));
    }

    IEnumerator MoveCoroutine(Vector3 position, float time)
    {
        inTransition = true;
        Vector3 start = transform.position;
        for (float t = 0f; t < time; t += Time.unscaledDeltaTime)
        {
            transform.position = Vector3.Lerp(start, position, t / time);
            yield return null;
        }
        transform.position = position;
        inTransition = false;
        moveCoroutine = null;
    }

    Vector3 LocalToWorld(Vector3 localPosition)
    {
        return transform.parent != null ? transform.parent.TransformPoint(localPosition) : localPosition;
    }

    public void OnGoingForward()
    {
        MoveTo(LocalToWorld(initLocalPosition + forwardOffset), transitionTime);
    }

    public void OnGoingBackWard()
    {
        MoveTo(LocalToWorld(initLocalPosition), transitionTime);
    }

    /// <summary>
    /// The camera travels with the ship in its normal place.
    /// </summary>
    public void OnGoingForwardWhenShipGoesForward()
    {
        if (moveCoroutine != null)
            StopCoroutine(moveCoroutine);
        inTransition = false;
        transform.localPosition = initLocalPosition;
    }

    public void FocusOnTarget(Vector3 target, float time)
    {
        if (!inTransition)
            positionBeforeFocus = transform.position;
        focusMoveTime = time;
        MoveTo(target + focusOffset, time);
    }

    public void OnDefocusTarget()
    {
        MoveTo(positionBeforeFocus, focusMoveTime);
    }
}
