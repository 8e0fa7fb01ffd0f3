/*
 * Pushes objects on the ball layer along propelDir when they enter this trigger, converting the
 * direction from local to world space. A cooldown allows at most one push per second.
 */
using UnityEngine;

public class PropellerLogic : MonoBehaviour
{
    public float propelForce = 1;
    public bool doResetVel = true;
    public Vector3 propelDir = Vector3.forward;
    private float totalCdTime = 1f; //每几秒反弹一次（目前作用是防抖）
    private Vector3 facingDir;
    private float cdTimer;
    private bool isOnCoolDown;

    private void Start()
    {
        cdTimer = totalCdTime;
    }
    void Update()
    {
        // Recomputed every frame so the push follows the object's current rotation.
        facingDir = transform.TransformDirection(propelDir);
        // cooldown
        if (isOnCoolDown)
        {
            cdTimer -= Time.deltaTime;
            if (cdTimer <= 0)
            {
                isOnCoolDown = false;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Any ball that enters while the cooldown runs gets no push at all.
        if (isOnCoolDown)
            return;
        if (other.gameObject.HasLayer(GlobalSettings.ballLayer))
        {
            // Zeroing velocity first makes the result independent of how the ball arrived.
            if (doResetVel)
            {
                other.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0);
            }
            // Uses AddForce with the default force mode, so the entering collider needs a
            // Rigidbody.
            other.GetComponent<Rigidbody>().AddForce(facingDir * propelForce);
            isOnCoolDown = true;
            cdTimer = totalCdTime;
        }
    }
    private void OnDrawGizmosSelected()
    {
        // Drawn five units along propelDir when selected in the editor; play is not affected.
        Vector3 gizmoDir = transform.TransformDirection(propelDir * 5);
        DrawArrowLogic.ForGizmo(transform.position, gizmoDir, 0.25f, 20);
    }
}
