/*
 * A gate that takes gateHp drops before it opens. Each OnGateDrop plays the drop animation and
 * uses up one hit. The hit that brings the count to zero spawns the ground particle, moves the
 * current stage to phase 2 and opens the gate. OnOpenGate acts only once; later calls do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GateLogic : MonoBehaviour, ILevelID {

    public bool isGateOpen = false;
    public Collider gateCollider;
    Animator gateAnimator;
    public AudioClip sfx_drop_gate;
    public GameObject particleGateTouchesGround;
    Transform particleGateTouchesGroundTransform;

    public bool disableColliderWhenOpenGate = true;


    public int gateHp = 2;
    /// <summary>
    /// Reset from gateHp in Awake, so the inspector value of gateHp is what counts.
    /// </summary>
    int gateCurHp = 2;

    void Awake()
    {
        gateAnimator = transform.GetComponentInChildren<Animator>();
        if (gateAnimator == null)
        {
            Debug.LogError("Cannot find Gate Animator");
        }
        particleGateTouchesGroundTransform = transform.Find("GateDropParticleTransform");
        gateCurHp = gateHp;


        if(gateCollider==null)
            gateCollider = GetComponentInChildren<Collider>();

    }

    #region ILevelID implementation

    public int LevelID
    {
        get;
        set;
    }

    #endregion
    public void OnGateDrop()
    {
        if (gateCurHp > 0)
        {
            gateCurHp--;
            gateAnimator.SetTrigger("trigDrop");
        }

        // Checked after the decrement, so with gateHp 2 the second drop reaches zero here.
        if (gateCurHp == 0)
        {

            Instantiate(particleGateTouchesGround, particleGateTouchesGroundTransform.position, particleGateTouchesGround.transform.rotation);
            SingleInstance<BattleController>.Instance.CurrentStage.EnterPhase(2);

            OnOpenGate();
        }

    }

    public void OnOpenGate() {
        if (!isGateOpen)
        {
            gateAnimator.SetTrigger("trigOpen");
            // With the collider off, objects can pass through the open gate.
            if(disableColliderWhenOpenGate)
                gateCollider.enabled = false;
            AudioManager.PlayAudio(GetComponent<AudioSource>(), sfx_drop_gate, false, 0.5f);

            Instantiate(particleGateTouchesGround, particleGateTouchesGroundTransform.position, particleGateTouchesGround.transform.rotation);
            isGateOpen = true;
        }
    }


}
