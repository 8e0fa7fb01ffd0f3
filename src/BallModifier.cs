/*
 * Attaches to a child of a pinball and switches that ball in and out of fever mode, and also
 * offers empty hit and charge hooks for subclasses to override. Awake finds the ball's game and
 * physics components in the parent hierarchy and subscribes to its landing event; OnEnable and
 * OnDisable keep that subscription single. When the ball lands while the battle's fever manager
 * reports fever, EnterFever moves the ball to another layer, stacks three attribute modifiers on
 * it and turns on a trigger child. ExitFever reverses each of these steps, and the inFever flag
 * lets each of the two calls act only once per transition.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier : SkillLogic, IFeverable {

    public LayerMask hitLayer;
    public bool ignoreNormalBounceBallHitModifier;

    /// <summary>
    /// Found in Awake from the parent hierarchy; later methods rely on Awake having run, and
    /// OnDisable and EnterFever check for null.
    /// </summary>
    protected PinballGameLogic pinballGameLogic;
    protected PinballPhysicalLogic pinballPhysicLogic;
    protected Vector3 tempPinballPosition;
    protected bool inFever = false;
    protected bool isPaused = false;
    protected AudioSource m_Audio;
    

    public PinballGameLogic MyBall {
        get {
            return pinballGameLogic;
        }
    }

    public PinballPhysicalLogic MyBallPhysic {
        get {
            return pinballPhysicLogic;
        }
    }

    #region fever mode
    /// <summary>
    /// Created once in Awake and kept, so ExitFever removes the very instances EnterFever added;
    /// freshly built modifiers would not match them.
    /// </summary>
    protected AttributeModifier feverBallSpeedMod;
    protected AttributeModifier feverBallRadiusMod;
    protected AttributeModifier feverBallDensityMod;
    
    /// <summary>
    /// These hold layer indices from NameToLayer rather than bit masks, since they are assigned
    /// straight to gameObject.layer.
    /// </summary>
    protected LayerMask ballLayer;
    protected LayerMask ingoreZombieBallLayer;

    #endregion

	protected virtual void Awake()
	{
        pinballGameLogic = GetComponentInParent<PinballGameLogic>();
        // Requires that the object carrying PinballGameLogic also has PinballPhysicalLogic; with
        // no PinballGameLogic in the parents this line throws.
        pinballPhysicLogic = pinballGameLogic.GetComponent<PinballPhysicalLogic>();
        pinballPhysicLogic.onLandOnGround += OnPinballLandOnGround;
        
        #region fever mode
        // Fever values: maximum speed is multiplied by 1.3, so a maximum of 10 becomes 13, while
        // radius and density use the Equal algorithm with 2.5 and 0.4.
        feverBallSpeedMod = new AttributeModifier(1.3f, AttributeModifierAlgorithmType.LinearMultiplication);
        feverBallRadiusMod = new AttributeModifier(2.5f, AttributeModifierAlgorithmType.Equal);
        feverBallDensityMod = new AttributeModifier(0.4f, AttributeModifierAlgorithmType.Equal);

        ballLayer = LayerMask.NameToLayer("Pinball");
        ingoreZombieBallLayer = LayerMask.NameToLayer("IgnoreZombiePinball");

        #endregion
        m_Audio = GetComponent<AudioSource>();
	}
		
    protected virtual void OnEnable()
    {
        if(pinballPhysicLogic != null) {
            // Awake subscribes before the first OnEnable, so removing first keeps the handler
            // registered exactly once, both on that first enable and on later re-enables.
            pinballPhysicLogic.onLandOnGround -= OnPinballLandOnGround;
            pinballPhysicLogic.onLandOnGround += OnPinballLandOnGround;
        }
    }

    protected virtual void OnDisable()
    {
        // Clears any pause set through SetPause, so a re-enabled modifier starts unpaused.
        isPaused = false;

        if(pinballGameLogic != null) {
            pinballGameLogic.GetComponent<PinballPhysicalLogic>().onLandOnGround -= OnPinballLandOnGround;
        }
    }

    protected virtual void Update()
    {

    }

    #region IHitTriggerable method ============================

    virtual public void DecorateDamageToTarget(ref CalculatedDamageData data, GameObject target)
    {

    }

    virtual public void HitTarget(GameObject target)
    {
        
    }

    #endregion

    protected virtual void playAudio(AudioClip clip)
    {
        // Without an AudioSource the clip is skipped and an error is logged instead of an
        // exception being thrown.
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, clip);
        }
        else
        {
            Debug.LogErrorFormat("{0} tried to play audio clip but is missing an AudioSource", gameObject.name);
        }
    }

    protected virtual void playAudio(AudioClip[] clips)
    {
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, clips);
        }
        else
        {
            Debug.LogErrorFormat("{0} tried to play audio clip but is missing an AudioSource", gameObject.name);
        }
    }

    protected virtual void OnPinballLandOnGround(PinballPhysicalLogic pinballPhysic)
    {
        // Reads the shared fever state on every landing; the inFever guard in EnterFever means
        // repeated landings during one fever change nothing.
        if(SingleInstance<BattleController>.Instance.feverManager.InFever)
        {
            EnterFever();
        }
    }

    protected virtual void SetPinballPhysicInFever(bool enterFever, PinballPhysicalLogic pinballPhysic)
    {
        if(enterFever)
        {
            // Zeroes the X and Z Euler angles so only the rotation about the vertical axis
            // remains, standing the ball upright.
            var theRotation = pinballPhysic.transform.rotation;
            var theAngleEulerZ = theRotation.eulerAngles;
            theAngleEulerZ.x = theAngleEulerZ.z = 0;
            pinballPhysic.transform.rotation = Quaternion.Euler(theAngleEulerZ);
        }

        // Runs on both entry and exit so that the added or removed attribute modifiers take effect
        // on the ball's physics.
        pinballPhysic.ApplyBallPhysicalAttributes(false);
    }

    #region SkillLogic method

    public virtual void AddCharge(int _chargeValue)
    {

    }

    public virtual void SetPause(bool _isPaused)
    {
        isPaused = _isPaused;
    }

    public void AddDuration(float time)
    {

    }

    #endregion

    #region IFeverable ============================

    virtual public void EnterFever(float duration = 99f)
    {
        // A second call while already in fever returns without stacking the modifiers again.
        if(!inFever)
        {
            inFever = true;

            if (pinballGameLogic != null)
			{
                // Switches the ball to the IgnoreZombiePinball layer; ExitFever puts it back on
                // the Pinball layer.
                pinballGameLogic.gameObject.layer = ingoreZombieBallLayer;
                pinballPhysicLogic.MaxSpeedAttribute.AddModifier(feverBallSpeedMod);
                pinballPhysicLogic.RadiusAttribute.AddModifier(feverBallRadiusMod);
                pinballPhysicLogic.DensityAttribute.AddModifier(feverBallDensityMod);

                // The upright rotation and attribute application happen in this call only when the
                // ball is already on the ground.
                if(pinballPhysicLogic.IsOnGround)
                {
                    SetPinballPhysicInFever(true, pinballPhysicLogic);
                }

                {
                    // Also searches inactive children, so a trigger left disabled by ExitFever is
                    // reused rather than duplicated.
                    BallModifierFeverModeTrigger feverTrigger = pinballGameLogic.GetComponentInChildren<BallModifierFeverModeTrigger>(true);
                    if(feverTrigger == null) {
                        GameObject triggerPrefab = Resources.Load<GameObject>("Prefabs/Items/FeverModBallTrigger");
                        if(triggerPrefab != null) {
                            // The new trigger is parented to this modifier, which sits under the
                            // ball, so the child search above finds it next time. SetOwner then
                            // computes its damage and spawns its wind effect.
                            var feverModeTriggerInstance = Instantiate(triggerPrefab, transform);
                            feverTrigger = feverModeTriggerInstance.GetComponent<BallModifierFeverModeTrigger>();
                            feverTrigger.SetOwner(this);
                        }
                    } else {
                        feverTrigger.gameObject.SetActive(true);
                    }
                }
			}
        }
    }

    virtual public void ExitFever()
    {
        if(inFever)
        {
            inFever = false;

            if (pinballGameLogic != null)
            {
                pinballGameLogic.gameObject.layer = ballLayer;
                pinballPhysicLogic.MaxSpeedAttribute.RemoveModifier(feverBallSpeedMod);
                pinballPhysicLogic.RadiusAttribute.RemoveModifier(feverBallRadiusMod);
                pinballPhysicLogic.DensityAttribute.RemoveModifier(feverBallDensityMod);

                SetPinballPhysicInFever(false, pinballPhysicLogic);

                {
                    // Without the inactive flag, this search finds only an active trigger.
                    BallModifierFeverModeTrigger feverTrigger = pinballGameLogic.GetComponentInChildren<BallModifierFeverModeTrigger>();
                    if(feverTrigger != null) {
                        feverTrigger.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    public bool InFever { get { return inFever; } }

    #endregion
}
