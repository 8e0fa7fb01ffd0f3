/*
 * Counts ball hits on a prop and, once enough land, swaps a static axe for the spinning one for a
 * fixed time. While the spinning axe is out, the capsule collider's centre sits at
 * triggeredStateColliderPositionY and hits are ignored. Reset moves the centre back and restores
 * the static axe. Update ends the active period and shows the prop's activate colour once the
 * cooldown has passed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(CapsuleCollider))]
public class LumberyardLogic : MonoBehaviour, IBallHit {

    public int triggerThreshold = 9;
    public float duration = 6f;
    public float minTriggerInterval = 1f;
    public float radius = 3f;
    public float axeRotateSpeed = 360f;

    public int normalStateColliderPositionY = 30;
    public int triggeredStateColliderPositionY = -100;

    public GameObject staticAxe;
    public GameObject axe;
    public Transform axeTransform;

    private CapsuleCollider capsuleCollider;

    private float lastTriggerTime;
    private bool isTriggered;
    private float triggerCount;

    private PropChangeColorLogic axe_changeColor;

    void OnDisable () {
        if (isTriggered) {
            Reset ();
        }
        if (axe != null) {
            isTriggered = false;
            axe.SetActive (false);
            if (axe_changeColor != null) {
                axe_changeColor.ShowNormalState();
            }
        }
    }

    void Awake() {
        // Set far in the past so that InCooldown is false from the first frame.
        lastTriggerTime = -99f;
        capsuleCollider = GetComponent<CapsuleCollider> ();
        axe_changeColor = GetComponentInChildren<PropChangeColorLogic>();
    }
    
    bool InCooldown {
        get {
            return Time.time - lastTriggerTime < minTriggerInterval;
        }
    }

    void Update() {
        if (isTriggered) {
            // duration counts from OnTriggered: after a trigger at t = 20 with 6 s, the axe is put
            // away on the first frame past t = 26.
            if (Time.time - lastTriggerTime > duration) {
                Reset ();
            }
        } else {
            if (InCooldown) return;

            if (axe_changeColor != null) {
                axe_changeColor.ShowActivateState();
            }
        }
    }

    public void OnTriggered () {
        triggerCount = 0;
        if (staticAxe != null) {
            staticAxe.SetActive (false);
        }
        if (axe != null) {
            axe.SetActive (true);
        }
        isTriggered = true;
        lastTriggerTime = Time.time;
        Vector3 newPos = capsuleCollider.center;
        newPos.y = triggeredStateColliderPositionY;
        capsuleCollider.center = newPos;
    }

    void Reset () {
        if (axe_changeColor != null) {
            axe_changeColor.ShowNormalState();
        }
        if (staticAxe != null) {
            staticAxe.SetActive (true);
        }
        if (axe != null) {
            axe.SetActive (false);
        }
        isTriggered = false;
        Vector3 newPos = capsuleCollider.center;
        newPos.y = normalStateColliderPositionY;
        capsuleCollider.center = newPos;
    }

    public void OnBallHit(Collider ball, Vector3 position) {
        if (isTriggered) return;
        // Hits are counted even during the cooldown, so the count can reach the threshold early
        // and fire on the first hit after the cooldown. The count is zeroed only when the axe
        // triggers.
        triggerCount++;

        if (InCooldown) {
            return;
        }

        if (triggerCount >= triggerThreshold) {
            OnTriggered ();
        }
    }
}
