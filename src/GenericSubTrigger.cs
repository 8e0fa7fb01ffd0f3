/*
 * Forwards trigger entries matching the current layer mask to an ISubTriggerOwner found on this
 * object or a parent; EnterFever and ExitFever switch between the normal mask and the fever mask.
 */
using UnityEngine;

public class GenericSubTrigger : MonoBehaviour {

    public LayerMask triggerLayer;
    public LayerMask feverModeLayerMask;

    LayerMask layerMask;

    ISubTriggerOwner subTriggerOwner;

    void Awake()
    {
        if(transform.parent != null)
            subTriggerOwner = GetComponentInParent<ISubTriggerOwner>();
        else
            subTriggerOwner = GetComponent<ISubTriggerOwner>();

        this.layerMask = this.triggerLayer;
    }
    void OnDisable()
    {
        // Disabling reverts to the normal mask, so fever mode never survives a disable.
        this.layerMask = this.triggerLayer;
    }
    void OnTriggerEnter(Collider other)
    {
        if(CustomMethods.HasLayer(other.gameObject,this.layerMask.value) && subTriggerOwner != null)
        {
            subTriggerOwner.OnSubTriggerEnter(other);
        }
    }

    public void EnterFever()
    {
        this.layerMask = this.feverModeLayerMask;
    }
    public void ExitFever()
    {
        this.layerMask = this.triggerLayer;
    }
}
