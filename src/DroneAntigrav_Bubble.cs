/*
 * A bubble that catches one zombie and floats it. A trigger contact that passes the layer, tag and
 * physics checks disables the zombie's logic, turns off its gravity and pushes it up. Each frame
 * the bubble then follows the zombie while its duration runs down. In normal mode a downward force
 * pulls the zombie back, and in fever mode it drifts with no drag. When time runs out the zombie's
 * physics are restored and the bubble is destroyed.
 */
using UnityEngine;

public class DroneAntigrav_Bubble : MonoBehaviour
{
    public float duration;
    GameObject attachedObject;
    public LayerMask attackableLayer;
    public bool fever;
    float startDuration;

    Vector3 normalScale;

    // prevent competition
    bool canEnterAttachment = true;

    void Start()
    {
        startDuration = duration;
        normalScale = transform.localScale;
    }

    void Update()
    {
        duration -= Time.deltaTime;

        if (!canEnterAttachment)
        {
            if (attachedObject != null)
            {
                // Sits half a unit above the zombie and eases back down from the 1.5x size it grew
                // to on catch.
                transform.position = attachedObject.transform.position + attachedObject.transform.up * 0.5f;
                transform.localScale = Vector3.Lerp(transform.localScale, normalScale, Time.deltaTime * 5);
                // The force scales with frame time. At 60 fps that is 2500 per frame.
                if(!fever)
                    attachedObject.GetComponent<Rigidbody>().AddForce(Vector3.down * 150000 * Time.deltaTime);
            }
            else
            {
                // If the caught zombie is destroyed, the bubble goes with it.
                Destroy(gameObject);
            }
        }
        else
        {
            // A bubble that catches nothing is removed after about 0.15 seconds.
            if (attachedObject == null && startDuration - duration > 0.15f)
            {
                Destroy(gameObject);
            }
        }

        if (duration <= 0)
        {
            if (attachedObject != null)
            {
                endAttachment();
            }
            Destroy(gameObject);
        }
    }

    void beginAttachment()
    {
        transform.localScale *= 1.5f;

        attachedObject.GetComponent<ZombieLogic>().enabled = false; // stop act
        // Only vertical movement and rotation stay free while the zombie floats.
        attachedObject.GetComponent<Rigidbody>().constraints = (RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ);
        attachedObject.GetComponent<Rigidbody>().mass = 900;
        attachedObject.GetComponent<Rigidbody>().angularDrag = 0;
        attachedObject.GetComponent<Rigidbody>().useGravity = false;

        if (fever)
        {
            attachedObject.GetComponent<Rigidbody>().drag = 0;
            attachedObject.GetComponent<Rigidbody>().AddForce(Vector3.up * 100000);
            attachedObject.GetComponent<Rigidbody>().AddTorque(new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * 200000);
        }
        else
        {
            attachedObject.GetComponent<Rigidbody>().AddTorque(new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * 9000);
            attachedObject.GetComponent<Rigidbody>().drag = 5;
            // Drag 5 slows the large upward push, and Update's downward pull brings the zombie
            // back.
            attachedObject.GetComponent<Rigidbody>().AddForce(Vector3.up * 12500 * 100);
        }
    }

    void endAttachment()
    {
        attachedObject.GetComponent<ZombieLogic>().enabled = true; // resume act
        if (!attachedObject.GetComponent<IHealth>().IsDead)
            attachedObject.GetComponent<ZombieLogic>().SetActive(true);
        attachedObject.GetComponent<Rigidbody>().mass = 999;
        attachedObject.GetComponent<Rigidbody>().drag = 1;
        attachedObject.GetComponent<Rigidbody>().angularDrag = 1;
        attachedObject.transform.localEulerAngles = new Vector3(0, 0, 0);
        // Puts the zombie upright at height zero. Then Y position and X/Z rotation are frozen, so
        // it moves on the ground again under gravity.
        attachedObject.transform.position = new Vector3(attachedObject.transform.position.x, 0, attachedObject.transform.position.z);
        attachedObject.GetComponent<Rigidbody>().constraints = (RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ);
        attachedObject.GetComponent<Rigidbody>().useGravity = true;
    }

    void OnTriggerEnter(Collider other)
    {
        // These physics checks also stop two bubbles from sharing a zombie. A caught zombie has
        // gravity off, mass 900 and angular drag 0. A released one has drag 1. Both fail drag > 1
        // or mass > 900.
        if (canEnterAttachment && 
            (attackableLayer.value & (1 << other.gameObject.layer)) > 0
            && other.CompareTag(GlobalSettings.tag_zombie) && other.GetComponent<ZombieLogic>() != null 
            && other.GetComponent<Rigidbody>().useGravity == true 
            && other.GetComponent<Rigidbody>().drag > 1
            && other.GetComponent<Rigidbody>().angularDrag > 0
            && other.GetComponent<Rigidbody>().mass > 900)
        {
            attachedObject = other.gameObject;
            beginAttachment();
            canEnterAttachment = false;
        }
    }
}
