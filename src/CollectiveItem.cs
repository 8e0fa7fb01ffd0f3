/*
 * Base for droppable and pickable battle items. Awake caches the animator, the pickup component
 * and the move and scale tweens. OnDrop stores an amount and blocks picking; OnPickup rolls a new
 * amount and raises the static onCollected event. Subclasses drive the animation and end in
 * OnDestinationReached, which fires the per-instance disappear callback. OnDisable resets scale
 * and that callback so pooled objects can be reused.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CollectiveItem : MonoBehaviour, IPickable, IDroppable
{
    public int minReward;
    public int maxReward = 10;
    public int amount;
    public bool fixAmount;
    public float flyDuration = 1;
    protected Transform destinationAnchor;
    protected Animator anim;
    protected MoveToAnimation moveAnim;
    protected ScaleToAnimation scaleAnim;
    protected Pickupable pickupable = null;
    public bool disappearInstantly;
    public bool disappearAfterAnimation;
    public Vector3 initScale;
    protected bool initialized = false;
	
    public virtual int currentAmount
    {
        get { return amount; }
        set
        {
            amount = value;
        }
    }


    public delegate void OnCollected(Transform trans);

    public System.Action<GameObject> delegataeOnDisappeared{get;set;}

    public static event OnCollected onCollected;

    public virtual void Awake()
    {
        pickupable = GetComponent<Pickupable>();
        anim = GetComponentInChildren<Animator>();
        initScale = transform.localScale;
        // The tweens are added if missing and set to ignore time scale.
        moveAnim = this.GetOrAddComponent<MoveToAnimation>();
        scaleAnim = this.GetOrAddComponent<ScaleToAnimation>();
        moveAnim.ignoreTimeScale = true;
        scaleAnim.ignoreTimeScale = true;
        initialized = true;
    }

    protected virtual void OnEnable()
    {
        
    }
    protected virtual void OnDisable()
    {
        // Applies only after Awake has captured initScale; it undoes any shrink from the scale
        // tween.
        if (initialized)
        {
            transform.localScale = initScale;
        }
        // Cleared so a pooled item never calls a previous user's callback.
        delegataeOnDisappeared = null;
    }

    public virtual int GenerateAmount()
    {
        if (fixAmount)
            return currentAmount;

        // Integer Random.Range excludes its maximum, so +1 makes maxReward reachable: 0 and 10
        // give 0 to 10.
        return UnityEngine.Random.Range(minReward, maxReward + 1);
    }


    #region IPickup implement
    public bool IsPickable { get; set; }

    public virtual void OnPickup()
    {
        currentAmount = GenerateAmount();

        if (onCollected != null)
            onCollected(transform);
		
    }
    #endregion

    #region IDroppable implement
    public virtual void OnDrop(int _amount)
    {
        if (pickupable != null)
        {

            pickupable.isPickable = false;
        }


        currentAmount = _amount;
    }

    public virtual void OnDrop()
    {
        OnDrop(GenerateAmount());
    }
    #endregion

    public virtual void OnAnimationCompleted()
    {

    }

    public virtual void OnDestinationReached(GameObject go)
    {
		if(delegataeOnDisappeared != null)
		{
			// Passes this item's own object, not the go argument.
			delegataeOnDisappeared(gameObject);
		}
	  }
}
