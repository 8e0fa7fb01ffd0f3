/*
 * Turns a touch drag into launcher aim and charge, previews the path, and fires the loaded ball on
 * release. Update reads InputController and routes press, hold and release to OnHoldDown, OnHold
 * and OnRelease, but only while the launcher is activated and holds a ball. OnHold derives the
 * drag ratio, yaw, pitch and force that OnRelease and ReleaseBall then use. RetrieveBall loads a
 * ball, and ReleaseBall or the pool drops it. Between stages the launcher tweens forward and
 * activates on arrival, then deactivates and rolls back after a shot or stage end, with LateUpdate
 * turning the wheels to match.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Activation state gates every input path: SetActive from IActive routes to OnActivate or
/// OnDeactivate, and the hold and release handlers return early while isActivated is false.
/// </summary>
public class CannonLogic : MonoBehaviour, IActive
{
    private bool isActivated = false;

    public bool IsActivated
    {
        get
        {
            return isActivated;
        }
    }

    /// <summary>
    /// true runs the full activation (animator trigger, guide, OnCannonActivated); false also drops
    /// any aim, hides the path preview and leaves slow motion and strategy mode.
    /// </summary>
    public void SetActive(bool active)
    {
        if (active == true)
        {      
            OnActivate();
        }
        else
        {
            OnDeactivate();
        }
    }

    [Header("Shoot Force")]
    private float dragDistance = 0;
    private float shootForce = 0;
    /// <summary>
    /// Yaw of the launcher in degrees; 180 is straight ahead, and the aim is kept within angleRange
    /// around it.
    /// </summary>
    private float dragDirection = 180;
    /// <summary>
    /// Drag limits are in pixels for a 640-pixel-tall screen and are rescaled to the real height
    /// once in Start, so the same fraction of screen travel gives full charge on any device.
    /// </summary>
    public float maxDragDistance = 150;
    public float minDragDistance = 10;

    /// <summary>
    /// Sets the fixed vertical term in the yaw formula in OnHold; larger values need more sideways
    /// drag to turn the same amount.
    /// </summary>
    public float CannonDragAngleMultiplier = 2.4f;


    //multiply the ratio 
    public float baseScreenHeightReference = 640;

    public float shootingFaintTime = 3;

    /// <summary>
    /// Force is linear in the drag ratio: shootForce = ratio * forceMultiplier + forceAdder, so
    /// with the defaults a ratio of 0.5 gives 0.5 * 50000 + 10000 = 35000.
    /// </summary>
    public float forceMultiplier = 50000;
    public float forceAdder = 10000;

    /// <summary>
    /// angleRange is the total yaw sweep in degrees, clamped to 0..180 in Start; with 90 the yaw
    /// stays between 135 and 225.
    /// </summary>
    [Header("Angle")]
    public float angleRange = 90;
    /// <summary>
    /// Pitch at zero charge; the resting pose that Update eases toward also uses it.
    /// </summary>
    public float minAngle = -30;
    public float minAngleMultiplielrToDirection = 1;
    private float minAngleMultiplier = 1;
    public float dragCannonSmooth = 50;

    [Header("Animation")]
    public float slowMotionTimeAfterShooting = 1;
    public float cannonGoForwardTime = 0.6f;
    public float cannonGoBackwardTime = 0.6f;
    /// <summary>
    /// Seconds, in unscaled time, between OnDeactivateAndGoBackWard and the actual retreat started
    /// from Update.
    /// </summary>
    private float goBackwardAfterLaunchTime = 0.5f;
    private float goBackwardAfterLaunchTimer = 0;
    private float goForwardAfterGameStartsTime = 0;
    public float resetRotationTime = 0.2f;
    private float delayedDeactiveTime = 0.667f;
    private float delayedDeactiveTimer = 0.0f;

    [Header("Particle Effect")]
    public GameObject launchParticle;
    public Transform launchParticleTransform;

    public Transform frontPosition;

    public Transform leftWheelTransform;
    public Transform rightWheelTransform;
    private Quaternion leftWheelOriginalRotation;
    private Quaternion rightWheelOriginalRotation;
    private float leftXDiff = 0;
    private float rightXDiff = 0;
    /// <summary>
    /// Wheel spin rates: degrees of wheel roll per meter of travel along z, and per degree of yaw
    /// change.
    /// </summary>
    private float wheelDegreePerMeter = 50;
    private float wheelDegreePerDegree = 1;

    /// <summary>
    /// isHoldingDown marks a press that began while active; canLaunch becomes true only once the
    /// drag passes minDragDistance, and a release without it cancels instead of firing.
    /// </summary>
    private bool isHoldingDown = false;
    private bool canLaunch = false;

    public Transform shootPoint;

    public GameObject shoot_guide;

    [Header("Projectile")]
    public ProjectileLogic projectile;
    private float startSpeed = 0;
    public float maxAngle;
    private float shootAngle = 0;
    private Animator cannonAnimator;
    private int chargeDegreeID;
    private int chargeAnimID;
    private int pullFullAnimID;

    [Header("Audio")]
    public AudioSource m_Audio;
    public AudioSource s_Audio;

    //=========================		Sounds		============================//

    public AudioClip sfx_startDrag;
    public AudioClip sfx_drag;
    public AudioClip sfx_maxDrag;
    public AudioClip[] sfx_shoot;
    public AudioClip[] sfx_ballFly;

    public bool showShootGuide = true;
    [Header("Others")]
    public Transform cameraTransform;

    private bool playDrag = true;
    private GameObject pinball;
    private PinballPhysicalLogic pinballPhysic;
    /// <summary>
    /// Anchor transforms are found by name under the parent in Start; the launcher tweens between
    /// them, and the original one is also the zero point for wheel rotation.
    /// </summary>
    private Transform originalTransform;
    private Transform backwardTransform;
    private Quaternion originalRotation;

    public bool BallistaOverdriveActive { get { return ballistaOverdriveActive; } set { ballistaOverdriveActive = value; } }
    private bool ballistaOverdriveActive;

    public bool HasBall 
    {
		get { return pinball != null; }
    }
    public bool HasBallPreparedForShoot { get; set; }

    public bool IsGoingForward { get; set; }
    public bool FpsMode
    {
        get;
        set;
    }

    public bool forceMaxShootAngleAndForce
    {
        get;
        set;
    }

    /// <summary>
    /// Static events are shared by every instance; OnDisable sets the first four to null, which
    /// also removes subscribers added by other objects.
    /// </summary>
    public static event Action<CannonLogic> OnCannonActivated;
    public static event Action<CannonLogic> OnCannonDeactivated;
    public static event Action<CannonLogic> OnCannonStartAiming;
    public static event Action<GameObject> OnCannonReleased;
    public static event Action<GameObject> OnSwitchedBall;

    /// <summary>
    /// Maps drag length to a 0..1 charge: with limits of 20 and 300 pixels after scaling, a
    /// 160-pixel drag gives (160 - 20) / 280 = 0.5. Forced mode always reports 1.
    /// </summary>
    public float DragRatio
    {
        get { return (forceMaxShootAngleAndForce) ? 1 : (dragDistance - minDragDistance) / (maxDragDistance - minDragDistance); }
    }

    /// <summary>
    /// Subscribes to battle flow events; OnDisable removes the same three handlers.
    /// </summary>
    private void OnEnable()
    {
        BattleController.OnStageFinished += HandleOnStageFinished;
        BattleController.OnBattleOver += HandleOnBattleOver;
        BattleController.OnBattleQuit += BattleController_OnBattleQuit;
    }

    private void OnDisable()
    {
        BattleController.OnStageFinished -= HandleOnStageFinished;
        BattleController.OnBattleOver -= HandleOnBattleOver;
        BattleController.OnBattleQuit -= BattleController_OnBattleQuit;

        // Ends any slow motion the aim started, since no release will come to stop it.
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        OnCannonActivated = null;
        OnCannonReleased = null;
        OnCannonDeactivated = null;
        OnCannonStartAiming = null;
    }

    private void OnApplicationQuit()
    {
        // Leaves the global shader keywords with HIDE_ELEMENT on and SHOW_ELEMENT off when the
        // application exits.
        Shader.DisableKeyword("SHOW_ELEMENT");
        Shader.EnableKeyword("HIDE_ELEMENT");
    }

    // Use this for initialization
    void Start()
    {
        // Looks up the animator and the named anchor and wheel children; missing ones are only
        // logged, but later code such as LateUpdate's wheel rotation relies on them.
        cannonAnimator = GetComponentInChildren<Animator>();
        if (cannonAnimator == null)
        {
            Debug.LogError("Cannot find cannon animator");
        }

        if (launchParticleTransform == null)
        {
            Debug.LogError("Cannot find launch particle transform");
        }

        originalTransform = transform.parent.Find("OriginalPosition");
        if (originalTransform == null)
        {
            Debug.LogError("Cannot find original transform");
        }

        backwardTransform = transform.parent.Find("BackwardPosition");
        if (backwardTransform == null)
        {
            Debug.LogError("Cannot find backward transform");
        }

        if (leftWheelTransform == null)
        {
            leftWheelTransform = transform.GetChild(1).GetChild(1);
            if (leftWheelTransform == null)
            {
                Debug.LogError("Cannot find left wheel transform");
            }
        }

        if (rightWheelTransform == null)
        {
            rightWheelTransform = transform.GetChild(1).GetChild(2);
            if (rightWheelTransform == null)
            {
                Debug.LogError("Cannot find right wheel transform");
            }
        }

        /* Range Check */
        if (angleRange < 0)
        {
            angleRange = 0;
        }
        else if (angleRange > 180)
        {
            angleRange = 180;
        }

        // Rest pose captured before any aiming; the wheels and the forward and backward tweens all
        // measure against it.
        originalRotation = transform.rotation;
        leftWheelOriginalRotation = leftWheelTransform.localRotation;
        rightWheelOriginalRotation = rightWheelTransform.localRotation;

        float multiplier = 1;

        // Screen.height is an int and the reference a float, so this is float division: a
        // 1280-pixel-tall screen gives 2 and doubles both drag limits.
        multiplier *= (Screen.height / baseScreenHeightReference);
        minDragDistance *= multiplier;
        maxDragDistance *= multiplier;

        chargeDegreeID = Animator.StringToHash("chargeDegree");
        chargeAnimID = Animator.StringToHash("Charge");
        pullFullAnimID = Animator.StringToHash("Base Layer.Pull_Full");

        // At 1280 pixels wide, 2.4 becomes 1.2, so the same pixel drag sideways turns the yaw
        // further.
        float ratio = 640f/Screen.width;
        CannonDragAngleMultiplier *= ratio;

        // Tweens run on unscaled time, so rolling in and out is not slowed by the slow motion used
        // while aiming.
        moveAnim = this.GetOrAddComponent<MoveToAnimation>();
        rotateAnim = this.GetOrAddComponent<RotateAnimation>();
        moveAnim.ignoreTimeScale = true;
        rotateAnim.ignoreTimeScale = true;
    }

    private MoveToAnimation moveAnim;
    private RotateAnimation rotateAnim;

    // Update is called once per frame
    void Update()
    {
        // Realign to the 0 angles
        if (isActivated && !canLaunch)
        {
            // Eases back toward the rest pose each frame while active but not aiming, using
            // unscaled time so slow motion doesn't slow it.
            transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(minAngle, 180, 0), 5 * Time.unscaledDeltaTime);
        }

        // Spells, manual mode and cinematics suspend input; an ongoing hold is ended with
        // canLaunch cleared, so OnRelease cancels rather than fires.
        if (SingleInstance<BattleController>.Instance.IsHeroCastingSpell || !SingleInstance<BattleController>.Instance.isCannonAutomatic
            || SingleInstance<BattleController>.Instance.InCinematic)
        {
            if (isHoldingDown == true)
            {
                canLaunch = false;
                OnRelease();
            }
            return;
        }

        // Input is read only with a ball loaded; hold and release are acted on only if this
        // launcher saw the press, so a press made while inactive or empty is ignored.
        if (isActivated && pinball != null)
        {
            if (SingleInstance<InputController>.Instance.IsHoldingDown)
            {
                OnHoldDown();
            }
            else if (SingleInstance<InputController>.Instance.IsHolding && isHoldingDown)
            {
                OnHold();
            }
            else if (SingleInstance<InputController>.Instance.IsHoldingUp && isHoldingDown)
            {
                OnRelease();
            }
        }

        // The timer armed by OnDeactivateAndGoBackWard counts down in unscaled time; on the frame
        // after it drops below zero it is cleared and the retreat starts, and zero means idle.
        if (goBackwardAfterLaunchTimer < 0)
        {
            goBackwardAfterLaunchTimer = 0;
            OnGoBackward();
        }
        else if (goBackwardAfterLaunchTimer > 0)
        {
            goBackwardAfterLaunchTimer -= Time.unscaledDeltaTime;
        }
    }

    private float leftWheelDegree;
    private float rightWheelDegree;

    private void LateUpdate()
    {
        // Wheel roll is recomputed from scratch each frame: being 1 m toward negative z from the
        // rest spot adds 50 degrees to both wheels, and a yaw 10 degrees below the rest yaw then
        // gives left 40 and right 60, like a steering vehicle.
        leftXDiff = 0;
        rightXDiff = 0;

        // Calculate how many meters cannon has moved on z axis
        leftXDiff = rightXDiff = (leftXDiff + (originalTransform.position.z - transform.position.z)) * wheelDegreePerMeter;

        leftXDiff -= (originalRotation.eulerAngles.y - transform.rotation.eulerAngles.y) * wheelDegreePerDegree;
        rightXDiff += (originalRotation.eulerAngles.y - transform.rotation.eulerAngles.y) * wheelDegreePerDegree;

        // Only the x angle is replaced, offset from the rest roll; the wheel's current y and z
        // angles are kept.
        leftWheelTransform.rotation = Quaternion.Euler(new Vector3(leftWheelOriginalRotation.eulerAngles.x + leftXDiff, leftWheelTransform.rotation.eulerAngles.y, leftWheelTransform.rotation.eulerAngles.z));
        rightWheelTransform.rotation = Quaternion.Euler(new Vector3(rightWheelOriginalRotation.eulerAngles.x + rightXDiff, rightWheelTransform.rotation.eulerAngles.y, rightWheelTransform.rotation.eulerAngles.z));
    }

    private void OnHoldDown()
    {
        if (isActivated == false)
        {
            return;
        }

        isHoldingDown = true;
    }

    private void OnHold()
    {
        if (isHoldingDown == false || isActivated == false)
        {
            return;
        }

        minAngleMultiplier = 1;
        if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentWeather == Weather.rainy)
        {
            minAngleMultiplier *= 0.8f;
        }

        // Only vertical travel sets the charge; an upward drag is replaced by a value just past
        // the threshold, so it counts as minimum charge instead of none.
        Vector3 dragDist = SingleInstance<InputController>.Instance.HoldPosition - SingleInstance<InputController>.Instance.BeginPosition;
        if (dragDist.y > 0)
        {
            dragDist.y = -minDragDistance - 0.01f;
        }
        dragDistance = Mathf.Abs(dragDist.y);
        if(forceMaxShootAngleAndForce)
        { dragDistance = maxDragDistance; }

        // First frame past the threshold: shows the path preview, raises OnCannonStartAiming and
        // plays the start sound, once per hold, since canLaunch stays true until release or reset.
        if (canLaunch == false && dragDistance > minDragDistance)
        {
            canLaunch = true;

            if (projectile != null)
            {
                projectile.gameObject.SetActive(true);
            }
            if (OnCannonStartAiming != null)
            {
                OnCannonStartAiming(this);
            }
            if (s_Audio != null)
            {
                AudioManager.PlayAudio(s_Audio, sfx_startDrag, false);
            }
        }

        if (canLaunch == false)
        {
            return;
        }

        // Entering strategy mode slows time; in FpsMode, once already in it, the slow motion is
        // reapplied on every frame of the hold.
        if (!SingleInstance<BattleController>.Instance.InStrategyMode)
        {
            SingleInstance<BattleController>.Instance.EnterSlowMotionAndStrategyMode();
        }
        else if(FpsMode)
        {SingleInstance<PinballUtility>.Instance.SlowMotionInstant(SingleInstance<BattleController>.Instance.strategyModeSlowMotionDegree, 10000000000000.0f);}

        // Capped so DragRatio is at most 1 from here on.
        if (dragDistance > maxDragDistance)
        {
            dragDistance = maxDragDistance;
        }

        float ratio = DragRatio;

        cannonAnimator.SetFloat(chargeDegreeID, ratio);
        
        // Below full charge, the charge clip is scrubbed to a normalized time equal to the ratio,
        // so the pose follows the finger; the looping drag sound starts once per hold through
        // playDrag.
        if (ratio < 1 && !ballistaOverdriveActive)
        {
            cannonAnimator.Play(chargeAnimID, 0, ratio);
            
            //Play Audio When Dragging
            if (m_Audio != null && playDrag)
            {
                playDrag = false;
                AudioManager.PlayAudio(m_Audio, sfx_drag, true);
            }                
        }
        else
        {
            // At full charge, or at any charge with overdrive, the full-pull state starts only if
            // it isn't already playing, so the max sound plays once; playDrag is re-armed so
            // falling back below full restarts the drag loop.
            var animState = cannonAnimator.GetCurrentAnimatorStateInfo(0);
            if (animState.fullPathHash != pullFullAnimID)
            {
                cannonAnimator.Play(pullFullAnimID);

                //Play Audio When dragging to max
                if (m_Audio != null)
                {
                    playDrag = true;
                    AudioManager.PlayAudio(m_Audio, sfx_maxDrag, true);
                }                    
            }
        }

        // Yaw depends only on the sideways drag x against a fixed vertical term k =
        // maxDragDistance * multiplier: x = 0 gives atan2(-k, 0) = -90 degrees, so 180; x = k
        // gives -45 degrees, so 135. Results outside the sweep are clamped to its edges below.
        dragDirection = -Mathf.Atan2(((-maxDragDistance) * CannonDragAngleMultiplier), (dragDist.x)) * Mathf.Rad2Deg + 90;

        if (dragDirection < 0 || dragDirection > 180 + angleRange / 2)
        {
            dragDirection = 180 + angleRange / 2;
        }
        else if (dragDirection >= 0 && dragDirection < 180 - angleRange / 2)
        {
            dragDirection = 180 - angleRange / 2;
        }

        // Side aims raise the minimum pitch: at yaw 180 the sine is 0, while at 135 it adds about
        // 0.71 times minAngleMultiplielrToDirection.
        float angleMultiplier = Mathf.Abs(Mathf.Sin(Mathf.Deg2Rad * (dragDirection))) * minAngleMultiplielrToDirection;

        shootForce = ratio * forceMultiplier + forceAdder;

        /*---------------Set the angle of Cannon base------------------*/
        if (canLaunch)
        {
            // At zero charge the pitch is minAngle plus that offset, and at full charge it reaches
            // maxAngle; Mathf.Lerp clamps the ratio to 0..1.
            shootAngle = Mathf.Lerp(minAngle + angleMultiplier, maxAngle, ratio);
        }
        else
        {
            shootAngle = 0;
        }

        Quaternion shootingAngleQ = Quaternion.Euler(shootAngle, dragDirection, 0);
        // Smoothed toward the target; with the default of 50 times unscaled delta, the lerp factor
        // reaches 1 at 50 fps or lower, and the launcher snaps.
        transform.localRotation = Quaternion.Lerp(transform.localRotation, shootingAngleQ, dragCannonSmooth * Time.unscaledDeltaTime);
        /*------------------------------------------------------------*/

        if (projectile != null && pinball != null)
        {
            // Preview speed is the velocity that one physics step of shootForce would give, F / m
            // * fixedDeltaTime, capped at the ball's max speed; for example 35000 / 1 * 0.02 = 700
            // before the cap. FpsMode uses mass 1 to match the Acceleration mode that ReleaseBall
            // uses then.
            float mass = pinballPhysic.MyRigidBody.mass;
            if (FpsMode)
            {
                mass = 1;
            }
            startSpeed = (shootForce / mass * Time.fixedDeltaTime > pinballPhysic.currentMaxSpeed) ? pinballPhysic.currentMaxSpeed : shootForce / mass * Time.fixedDeltaTime;
            projectile.UpdateProjectile(startSpeed, pinballPhysic.YAxisGravity + Physics.gravity);
        }
    }

    private void OnRelease()
    {
        // The hold ends whatever happens next, so Update stops routing hold input until a new
        // press.
        isHoldingDown = false;
        playDrag = true;

        if (isActivated == false)
        {
            return;
        }

        // A release before the drag passed the threshold only clears the aim; the launcher stays
        // active with the ball loaded.
        if (canLaunch == false)
        {
            ResetToActivatedState();
        }
        else
        {
            canLaunch = false;

            //=========================		Play Audio When Shoot		============================//
            if (m_Audio != null)
            {
                AudioManager.PlayAudio(m_Audio, sfx_shoot, false);
                AudioManager.PlayAudio(m_Audio, sfx_ballFly, false);
                AudioManager.Stop(s_Audio);
            }

            cannonAnimator.SetTrigger("trigLaunch");
            cannonAnimator.SetFloat(chargeDegreeID, 0);

            // Builds a pitch-only direction; ReleaseBall adds the yaw from dragDirection.
            Quaternion angle = Quaternion.Euler(new Vector3(shootAngle, 0, 0));
            Vector3 direction = angle * Vector3.forward;
            direction = direction.normalized;

            // Set the ball to shoot...
            if (pinball != null)
            {
                ReleaseBall(direction);
                // Each real launch adds 1 to the progress of the default-launcher research record.
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.ship_launcher_default).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.ship_launcher_default));
            }

            // Normal mode ends the turn by deactivating, rolling back and moving the camera.
            // FpsMode stays active, only hiding the preview and ending slow motion, ready for the
            // next ball from RetrieveBall.
            if (!FpsMode)
            {
                OnDeactivate();
                OnGoBackward();
                SingleInstance<BattleController>.Instance.CameraLogic.OnGoingBackWard();
            }
            else
            {
                if (projectile != null)
                {
                    projectile.gameObject.SetActive(false);
                }
                SingleInstance<PinballUtility>.Instance.StopSlowMotion();
            }

            if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentWeather == Weather.sunny)
            {

                // The launch effect spawns only in sunny weather, from the pool, combining the
                // anchor's rotation with the prefab's own.
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(launchParticle, launchParticleTransform.position, launchParticleTransform.rotation * launchParticle.transform.rotation);
            }

            SingleInstance<PinballUtility>.Instance.CameraShake(0.5f, 0.5f, 30, 0, false);
        }
    }

    /// <summary>
    /// Fires with a random force ratio of 0..1, a pitch from minAngle to maxAngle + 1 and a yaw
    /// within the sweep, skipping drag input; OnRelease still needs the launcher activated, and
    /// ReleaseBall needs a loaded ball.
    /// </summary>
    public void AutoShoot()
    {
        canLaunch = true;

        shootForce = UnityEngine.Random.Range(0.0f, 1.0f) * forceMultiplier + forceAdder;
        shootAngle = UnityEngine.Random.Range(minAngle, maxAngle + 1);

		dragDirection = UnityEngine.Random.Range(180 - angleRange / 2, 180 + angleRange / 2);

        Quaternion angle = Quaternion.Euler(shootAngle, dragDirection, 0);
        transform.localRotation = angle;
        OnRelease();
    }

    // Pass in the pinballLogic not the gameobject!
    public void RetrieveBall(PinballGameLogic ball)
    {
        // A null ball is logged and ignored, leaving any ball already held.
        if (ball == null)
        {
            Debug.LogError("Failed to retrieve ball, the ball is null");
            return;
        }

        pinball = ball.gameObject;
        pinball.SetActive(true);

        // The ball rides on shootPoint at its origin until ReleaseBall unparents it; retrieval
        // listeners run before the physics attributes are applied and the scale is set to 0.9.
        pinball.transform.SetParent(shootPoint);
        pinball.transform.localPosition = Vector3.zero;

        ExecuteEvents.Execute<IPinballOnRetrieved>(pinball, null, (x, y) => { x.OnRetrieved(); });
        pinballPhysic = pinball.GetComponent<PinballPhysicalLogic>();
        pinballPhysic.ApplyBallPhysicalAttributes(true);

        //=========================		Change ball scale when shoot		============================//
        pinball.transform.localScale = Vector3.one * 0.9f;
    }

    public void SwitchBall()
    {
        // Puts the current hero's ball back into play at the last recorded pinball spot instead of
        // loading it; the velocity is restored only if that ball was last on the ground.
        // pinballPhysic now refers to this ball, while pinball is unchanged.
        Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHero;
        HeroLogic charLogic;
        GameObject charObj;
        charObj = hero.MyGameObject;
        charLogic = charObj.GetComponent<HeroLogic>();
        var ball = charLogic.MyBall.gameObject;
        ball.transform.position = SingleInstance<BattleController>.Instance.LastPinballPosition;
        ball.transform.SetParent(null);
        ball.SetActive(true);

        
        pinballPhysic = ball.GetComponent<PinballPhysicalLogic>();
        if (SingleInstance<BattleController>.Instance.LastPinballOnGround)
        {
            pinballPhysic.LandOnGround();            
            pinballPhysic.MyRigidBody.velocity = SingleInstance<BattleController>.Instance.LastPinballVelocity;
        }

        if (OnSwitchedBall != null) { OnSwitchedBall(ball); }
    }

    public void ReleaseBall(Vector3 direction)
    {
        // Unparented first, so the force moves the ball in world space rather than along with the
        // launcher.
        pinball.transform.SetParent(null);
        pinball.GetComponent<PinballGameLogic>().OnShoot();
        pinball.GetComponent<PinballPhysicalLogic>().OnShoot();

        Rigidbody r = pinball.GetComponent<Rigidbody>();
        // ForceMode.Force scales by mass and by the physics step; FpsMode's Acceleration ignores
        // mass, matching the preview's mass of 1.
        ForceMode fMode = ForceMode.Force;
        if (FpsMode)
        { fMode = ForceMode.Acceleration; }
        r.AddForce((Quaternion.Euler(0, dragDirection, 0) * direction) * shootForce, fMode);

        /* ---------- @ADD @QUEST @1130 : BallWasLaunchedOnceForThisBall ---------- */
        pinball.GetComponent<PinballPhysicalLogic>().quest_ballWasLaunched = true;
        /* ---------- @END @ADD @QUEST @1130 : BallWasLaunchedOnceForThisBall ---------- */

        Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.BallFireCounter);

        if (OnCannonReleased != null)
        {
            OnCannonReleased(pinball);
        }

        // Dropping the reference makes HasBall false and stops Update from reading input until the
        // next RetrieveBall.
        LoseBall();
    }

    private void CollectBallToPool()
    {    
        // Returns the held ball to PinballPool and clears the references; nothing happens without
        // a ball.
        if (pinball != null)
        {
            Singleton<PinballPool>.Instance.Add(pinball);
            LoseBall();
        }
    }

    private void LoseBall()
    {
        pinball = null;
        pinballPhysic = null;
    }

    /// <summary>
    /// Runs when the forward tween completes or through SetActive; it clears IsGoingForward so the
    /// next OnActivateAndGoForward can start another trip.
    /// </summary>
    private void OnActivate()
    {
        IsGoingForward = false;
        isActivated = true;

        cannonAnimator.SetTrigger("trigActive");
        if (showShootGuide)
        {
            shoot_guide.SetActive(true);
        }

        if (OnCannonActivated != null)
        {
            OnCannonActivated(this);
        }
    }

    /// <summary>
    /// Clears all aim values and leaves slow motion and strategy mode; it does not touch the held
    /// ball.
    /// </summary>
    private void OnDeactivate()
    {
        IsGoingForward = false;
        isActivated = false;
        canLaunch = false;
        shootAngle = 0;
        shootForce = 0;

        if (projectile != null)
        {
            projectile.gameObject.SetActive(false);
        }
        if (showShootGuide)
        {
            shoot_guide.SetActive(false);
        }

        SingleInstance<BattleController>.Instance.ExitSlowMotionAndStrategyMode();

        if (OnCannonDeactivated != null)
        {
            OnCannonDeactivated(this);
        }
    }

    /// <summary>
    /// Cancels the aim but, unlike OnDeactivate, keeps the launcher active and the ball loaded, and
    /// leaves slow motion as it is.
    /// </summary>
    private void ResetToActivatedState()
    {
        canLaunch = false;
        shootAngle = 0;
        shootForce = 0;

        if (projectile != null)
        {
            projectile.gameObject.SetActive(false);
        }
        if (showShootGuide)
        {
            shoot_guide.SetActive(false);
        }
        
        shootAngle = 0;
        shootForce = 0;

        if (projectile != null)
        {
            projectile.gameObject.SetActive(false);
        }
        if (showShootGuide)
        {
            shoot_guide.SetActive(false);
        }
    }

    public void OnActivateAndGoForward()
    {
        // Ignored in manual mode; IsGoingForward stops a second call from starting another
        // coroutine or reloading the ball mid-trip, and clearing the backward timer cancels a
        // pending retreat.
        if (!SingleInstance<BattleController>.Instance.isCannonAutomatic)
        {
            return;
        }

        if (IsGoingForward == false)
        {
            IsGoingForward = true;
            goBackwardAfterLaunchTimer = 0;
            delayedDeactiveTimer = 0;
            moveAnim.Reset();
            rotateAnim.Reset();
            StartCoroutine(ActivateAndGoForwardCoroutine());
        }
    }

    IEnumerator ActivateAndGoForwardCoroutine()
    {
        // Loads the current hero's ball first, then waits, then starts the tween that activates
        // the launcher on arrival.
        RetrieveBall(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyBall);
        yield return new WaitForSeconds(goForwardAfterGameStartsTime);
        OnGoForward();
    }

    public void OnDeactivateAndGoBackWard()
    {
        IsGoingForward = false;
        OnDeactivate();
        // Stops running tweens and resets the move and rotate animations, then arms the timer that
        // Update counts down to start the roll back.
        iTween.Stop(gameObject);
        moveAnim.Reset();
        rotateAnim.Reset();

        goBackwardAfterLaunchTimer = goBackwardAfterLaunchTime;
    }

    private void OnGoForward()
    {
        // Activation is deferred to the tween's completion callback, so input is ignored while the
        // launcher is still rolling in.
        moveAnim.MoveTo(originalTransform.position, cannonGoForwardTime, EaseType.none, 
            null, 
            (GameObject go) =>
            {
                OnActivate();
            });

        rotateAnim.RotateTo(Quaternion.Euler(originalRotation.eulerAngles), cannonGoForwardTime, EaseType.none, false);

        SingleInstance<BattleController>.Instance.CameraLogic.OnGoingForward();
    }
		
    private void OnGoBackward()
    {
        // Moves to the backward anchor and rotates back to the rest pose; the launcher stays
        // deactivated.
        moveAnim.MoveTo(backwardTransform.position, cannonGoBackwardTime, EaseType.none);

        // revert rotation
        rotateAnim.RotateTo(Quaternion.Euler(originalRotation.eulerAngles), cannonGoBackwardTime, EaseType.none, false);
    }

    void HandleOnLevelStart(int curLevel)
    {
    }

    void HandleOnStageFinished(int curLevel)
    {
        OnDeactivateAndGoBackWard();
    }

    void HandleOnAllBallDisappear(int curLevel)
    {
    }

    /// <summary>
    /// The end of a battle retreats and also returns any held ball to the pool.
    /// </summary>
    void HandleOnBattleOver(int curLevel, bool result)
    {
        OnDeactivateAndGoBackWard();
        CollectBallToPool();
    }

    /// <summary>
    /// Quitting returns a held ball to the pool without moving the launcher.
    /// </summary>
    void BattleController_OnBattleQuit()
    {
        if (pinball != null)
        {
            CollectBallToPool();
        }
    }
}
