/*
 * Runs a timed ultimate skill that lowers two cannons onto the ship's flipper spots, lets the
 * player aim each one by dragging on its half of the screen, and fires alternating pooled shells
 * until the round count runs out. SkillCoroutine drops the cannons over a fixed number of frames
 * and hides the flippers. It then switches on slow motion, camera shake and a finer physics step,
 * and fires in real-time intervals. Update turns the cannons while isActive is set. CastSkillOver,
 * reached from the coroutine or from the stage-finished event, undoes these changes and lifts the
 * cannons away with SkillOverCoroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_CannonMaster : UltimateSkill
{
    public float ammoSpeed;
    public UISkillHintPic skillHint;

    public AudioClip sfx_shoot;

    /// <summary>
    /// Yaw step in degrees applied once per frame while a drag is detected; it is not scaled by
    /// frame time, so turning speed follows the frame rate.
    /// </summary>
    private float degreePerFrame
    {
        get { return 1.2f; }
    }

    private float damagePerRound
    {
        get
        {
            return
                Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue *
                0.3f;
        }
    }

    /// <summary>
    /// The hero's element damage cancels out of the round count, so only the multiplier matters:
    /// level 1 gives 45/0.3 ≈ 150 rounds and level 5 gives 75/0.3 = 250 rounds.
    /// </summary>
    private float totalDamage
    {
        get
        {
            return Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue *
                   elementDamageMultiplier;
        }
    }

    /// <summary>
    /// Levels up to 4 gain 5 per level and higher levels gain 7, e.g. level 4 → 60 and level 5 →
    /// 75.
    /// </summary>
    private float elementDamageMultiplier
    {
        get
        {
            if (level <= 4)
                return 40 + 5 * level;
            return 40 + 7 * level;
        }
    }

    public Animator leftAni;
    public Animator rightAni;

    public float leftCannonLeftMax, leftCannonRightMax;
    public float rightCannonLeftMax, rightCannonRightMax;

    public override float Duration
    {
        get { return duration; }
    }

    /// <summary>
    /// Yaw limits built once in Awake from the inspector angles; Update compares the cannon's
    /// localRotation against them.
    /// </summary>
    private Quaternion leftLeftMax, leftRightMax;
    private Quaternion rightLeftMax, rightRightMax;

    /// <summary>
    /// Screen position of the steering finger or mouse on the previous frame. In the mouse path
    /// Vector2.zero means "this side is not being steered".
    /// </summary>
    private Vector2 lastLeftPress;
    private Vector2 lastRightPress;

    public GameObject leftWrap, rightWrap;
    public GameObject leftCannon, rightCannon;

    public ParticleSystem leftFire, rightFire;
    public GameObject bulletPrefab;

    private Vector3 leftEnd;
    private Vector3 rightEnd;

    private Vector3 leftStart;
    private Vector3 rightStart;

    /// <summary>
    /// Finger IDs of the touches steering each cannon; -1 means no finger is tracked.
    /// </summary>
    private int leftFingerID = -1;
    private int rightFingerID = -1;

    private int totalRound
    {
        get { return Mathf.CeilToInt(totalDamage / damagePerRound); }
    }

    /// <summary>
    /// Each loop iteration fires both cannons and waits this long in real time. Half of totalRound
    /// iterations therefore take about Duration * 2 / totalRound * totalRound / 2 = Duration
    /// seconds in all.
    /// </summary>
    private float intervalBetweenRound
    {
        get { return Duration * 2 / totalRound; }
    }

    private void Awake()
    {
        leftLeftMax = Quaternion.Euler(0, leftCannonLeftMax, 0);
        leftRightMax = Quaternion.Euler(0, leftCannonRightMax, 0);

        rightLeftMax = Quaternion.Euler(0, rightCannonLeftMax, 0);
        rightRightMax = Quaternion.Euler(0, rightCannonRightMax, 0);
    }

    private void OnEnable()
    {
        // Ending the stage ends the skill, so slow motion, the physics step and the flippers are
        // restored even if the firing loop is cut short.
        BattleController.OnStageFinished += BattleController_OnStageFinished;
    }

    private void OnDisable()
    {
        BattleController.OnStageFinished -= BattleController_OnStageFinished;
    }

    private void BattleController_OnStageFinished(int id)
    {
        CastSkillOver();
    }


    private void Update()
    {
        if (isActive)
        {
            // On touch devices each screen half steers its own cannon, so both can be aimed at
            // once. With a mouse only the side most recently pressed is steered.
            if (Input.touchSupported)
            {
                // A lift on either side releases that side's finger so that a later touch can
                // claim it.
                if (SingleInstance<InputController>.Instance.IsPressingLeftUp)
                {
                    leftFingerID = -1;
                }

                if (SingleInstance<InputController>.Instance.IsPressingRightUp)
                {
                    rightFingerID = -1;
                }

                // On a press frame only the finger is captured; no turning happens until later
                // frames. Touches in the bottom YTouchBlack fraction of the screen are ignored.
                if (SingleInstance<InputController>.Instance.IsPressingLeftDown ||
                    SingleInstance<InputController>.Instance.IsPressingRightDown)
                {
                    if (SingleInstance<InputController>.Instance.IsPressingLeftDown)
                    {
                        for (int i = 0; i < Input.touchCount; i++)
                        {
                            Touch touch = Input.GetTouch(i);
                            if (touch.position.x < Screen.width / 2)
                            {
                                if (touch.position.y >
                                    Screen.height * SingleInstance<InputController>.Instance.YTouchBlack)
                                {
                                    lastLeftPress = touch.position;
                                    leftFingerID = touch.fingerId;
                                }
                            }
                        }
                    }

                    if (SingleInstance<InputController>.Instance.IsPressingRightDown)
                    {
                        for (int i = 0; i < Input.touchCount; i++)
                        {
                            Touch touch = Input.GetTouch(i);
                            if (touch.position.x >= Screen.width / 2)
                            {
                                if (touch.position.y >
                                    Screen.height * SingleInstance<InputController>.Instance.YTouchBlack)
                                {
                                    lastRightPress = touch.position;
                                    rightFingerID = touch.fingerId;
                                }
                            }
                        }
                    }
                }
                else if (Input.touchCount > 0)
                {
                    for (int i = 0; i < Input.touchCount; i++)
                    {
                        Touch touch = Input.GetTouch(i);
                        // Dragging right by more than 0.05 px turns the cannon by -degreePerFrame
                        // toward leftLeftMax. Dragging left turns it the other way toward
                        // leftRightMax. Turning is skipped when the rotation already equals that
                        // limit.
                        if (touch.fingerId == leftFingerID)
                        {
                            if ((touch.position - lastLeftPress).x > 0.05f)
                            {
                                if (Quaternion.Angle(leftLeftMax, leftCannon.transform.localRotation) > 0)
                                {
                                    leftCannon.transform.Rotate(Vector3.up, -degreePerFrame);
                                }
                            }
                            else if ((touch.position - lastLeftPress).x < -0.05f)
                            {
                                if (Quaternion.Angle(leftCannon.transform.localRotation, leftRightMax) > 0)
                                {
                                    leftCannon.transform.Rotate(Vector3.up, degreePerFrame);
                                }
                            }

                            // The reference is updated each frame, so turning depends on movement
                            // since the last frame and not on total drag distance.
                            lastLeftPress = touch.position;
                        }
                        else if (touch.fingerId == rightFingerID)
                        {
                            if ((touch.position - lastRightPress).x > 0.05f)
                            {
                                if (Quaternion.Angle(rightLeftMax, rightCannon.transform.localRotation) > 0)
                                {
                                    rightCannon.transform.Rotate(Vector3.up, -degreePerFrame);
                                }
                            }
                            else if ((touch.position - lastRightPress).x < -0.05f)
                            {
                                if (Quaternion.Angle(rightCannon.transform.localRotation, rightRightMax) > 0)
                                {
                                    rightCannon.transform.Rotate(Vector3.up, degreePerFrame);
                                }
                            }

                            lastRightPress = touch.position;
                        }
                    }
                }
            }
            else
            {
                if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
                {
                    if (SingleInstance<InputController>.Instance.IsPressingLeftDown)
                    {
                        if (Input.mousePosition.x < Screen.width / 2)
                        {
                            if (Input.mousePosition.y >
                                Screen.height * SingleInstance<InputController>.Instance.YTouchBlack)
                            {
                                // Zeroing the other side's reference hands mouse steering over to
                                // this cannon alone.
                                lastLeftPress = Input.mousePosition;
                                lastRightPress = Vector2.zero;
                            }
                        }
                    }
                    else if (SingleInstance<InputController>.Instance.IsPressingRightDown)
                    {
                        if (Input.mousePosition.x >= Screen.width / 2)
                        {
                            if (Input.mousePosition.y >
                                Screen.height * SingleInstance<InputController>.Instance.YTouchBlack)
                            {
                                lastRightPress = Input.mousePosition;
                                lastLeftPress = Vector2.zero;
                            }
                        }
                    }
                    else if (lastLeftPress != Vector2.zero)
                    {
                        if (((Vector2)Input.mousePosition - lastLeftPress).x > 0.05f)
                        {
                            if (Quaternion.Angle(leftLeftMax, leftCannon.transform.localRotation) > 0)
                            {
                                leftCannon.transform.Rotate(Vector3.up, -degreePerFrame);
                            }
                        }
                        else if (((Vector2)Input.mousePosition - lastLeftPress).x < -0.05f)
                        {
                            if (Quaternion.Angle(leftCannon.transform.localRotation, leftRightMax) > 0)
                            {
                                leftCannon.transform.Rotate(Vector3.up, degreePerFrame);
                            }
                        }

                        lastLeftPress = Input.mousePosition;
                    }
                    else if (lastRightPress != Vector2.zero)
                    {
                        if (((Vector2)Input.mousePosition - lastRightPress).x > 0.05f)
                        {
                            if (Quaternion.Angle(rightLeftMax, rightCannon.transform.localRotation) > 0)
                            {
                                rightCannon.transform.Rotate(Vector3.up, -degreePerFrame);
                            }
                        }
                        else if (((Vector2)Input.mousePosition - lastRightPress).x < -0.05f)
                        {
                            if (Quaternion.Angle(rightCannon.transform.localRotation, rightRightMax) > 0)
                            {
                                rightCannon.transform.Rotate(Vector3.up, degreePerFrame);
                            }
                        }

                        lastRightPress = Input.mousePosition;
                    }
                }
            }
        }
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        // Clearing the tracked fingers and positions means no drag left over from an earlier cast
        // turns the cannons.
        leftFingerID = -1;
        rightFingerID = -1;

        lastLeftPress = Vector2.zero;
        lastRightPress = Vector2.zero;

        base.CastSkillBegan(target, position);
    }

    protected override IEnumerator SkillCoroutine()
    {
        // Set position
        leftWrap.transform.SetParent(SingleInstance<BattleController>.Instance.Ship.transform.Find("Flippers"), false);
        // Parenting to the ship's "Flippers" child keeps the cannons moving with the ship. Only
        // after that are they placed on the flipper positions.
        rightWrap.transform.SetParent(SingleInstance<BattleController>.Instance.Ship.transform.Find("Flippers"), false);
        leftWrap.transform.position = SingleInstance<BattleController>.Instance.Ship.leftFlipper.transform.position;
        rightWrap.transform.position = SingleInstance<BattleController>.Instance.Ship.rightFlipper.transform.position;

        leftEnd = leftWrap.transform.position;
        rightEnd = rightWrap.transform.position;

        // The cannons start 10 units above their resting spot, and the drop lerps from there.
        leftWrap.transform.position = leftEnd + Vector3.up * 10f;
        rightWrap.transform.position = rightEnd + Vector3.up * 10f;

        leftStart = leftWrap.transform.position;
        rightStart = rightWrap.transform.position;

        leftCannon.transform.localRotation = Quaternion.identity;
        rightCannon.transform.localRotation = Quaternion.identity;

        // Drop down
        leftWrap.SetActive(true);
        rightWrap.SetActive(true);

        float delta = 0f;
        // delta counts frames, not seconds: with droptime 20 the cannon moves 0.5 units per frame
        // and lands after about 21 frames.
        while ((leftWrap.transform.position - leftEnd).magnitude > 0.1f)
        {
            leftWrap.transform.position = Vector3.Lerp(leftStart, leftEnd, delta / droptime);
            rightWrap.transform.position = Vector3.Lerp(rightStart, rightEnd, delta / droptime);
            delta += 1f;
            yield return null;
        }

        skillHint.ShowUIHint();

        SingleInstance<BattleController>.Instance.Ship.leftFlipper.SetActive(false);
        SingleInstance<BattleController>.Instance.Ship.rightFlipper.SetActive(false);

        // Slow motion and shake are started with very long durations, so they last until
        // CastSkillOver stops them.
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.2f, 1e13f);
        SingleInstance<PinballUtility>.Instance.CameraShake(99999, 0.3f, 30f, 0, true);

        // The flag keeps the first saved physics step, so a later cast cannot save the overridden
        // 0.002 as the value to restore.
        if (!setPreviousFixedTimeStep)
        {
            previousFixedTimeStep = Time.fixedDeltaTime;
            setPreviousFixedTimeStep = true;
        }

        Time.fixedDeltaTime = overrideFixedTimeStep;

        timer = Duration;
        for (int i = 0; i < totalRound / 2; i++)
        {
            // A random 0–0.12 s gap separates the left and right shots within a round. That gap is
            // subtracted from the following wait so the round length stays the same.
            var deltaLR = Random.Range(0f, 0.12f);

            leftFire.Play();
            rightFire.Play();

            Fire(leftCannon.transform);
            leftAni.Play("Shoot", -1, 0.0f);

            // Real-time waits keep the firing rate steady even though slow motion scales game
            // time.
            yield return new WaitForSecondsRealtime(deltaLR);

            Fire(rightCannon.transform);
            rightAni.Play("Shoot", -1, 0.0f);

            // timer counts down linearly for display, e.g. with 75 iterations, i = 74 leaves
            // Duration / 75.
            timer = Duration * (1 - i / (totalRound / 2f));

            yield return new WaitForSecondsRealtime(intervalBetweenRound - deltaLR);
            // Firing stops while the game is paused. Slow motion is applied again afterwards in
            // case the pause changed the time scale.
            yield return new WaitUntil(() => !SingleInstance<BattleController>.Instance.GamePaused);

            SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.2f, 1e13f);
        }

        timer = 0;
        CastSkillOver();
    }

    public override void CastSkillOver()
    {
        // Both the stage-finished event and the coroutine's end can call this method. The isActive
        // check lets the cleanup run only once per cast.
        if (isActive == true)
        {
            base.CastSkillOver();

            Time.fixedDeltaTime = previousFixedTimeStep;

            SingleInstance<PinballUtility>.Instance.CameraShakeStopPrevious(1f, 0.5f, 30f, 0);
            SingleInstance<PinballUtility>.Instance.StopSlowMotion();

            skillHint.Close();

            SingleInstance<BattleController>.Instance.Ship.leftFlipper.SetActive(true);
            SingleInstance<BattleController>.Instance.Ship.rightFlipper.SetActive(true);


            Debug.Log("<color=#449dd5>CannonMaster </color>totalDamage: " + totalDamage);


            StartCoroutine(SkillOverCoroutine());
        }
    }

    /// <summary>
    /// Lifts the cannons back up with the same frame-based lerp as the drop. It then parents them
    /// back under this object, resets their position and hides them, ready for the next cast.
    /// </summary>
    private IEnumerator SkillOverCoroutine()
    {
        // Drop down
        int delta = 0;
        while ((leftWrap.transform.position - leftStart).magnitude > 0.1f)
        {
            // delta is an int, but droptime is a float, so the division still gives a fractional
            // lerp factor.
            leftWrap.transform.position = Vector3.Lerp(leftEnd, leftStart, delta / droptime);
            rightWrap.transform.position = Vector3.Lerp(rightEnd, rightStart, delta / droptime);
            delta += 1;
            yield return null;
        }

        leftWrap.transform.SetParent(this.transform, false);
        rightWrap.transform.SetParent(this.transform, false);
        leftWrap.transform.position = leftEnd;
        rightWrap.transform.position = rightEnd;

        leftWrap.SetActive(false);
        rightWrap.SetActive(false);
    }

    /// <summary>
    /// Spawns one shell at the cannon's position and sends it 35 units along the cannon's forward
    /// direction. If the pool returns null, nothing happens and no sound plays.
    /// </summary>
    private void Fire(Transform parent)
    {
        GameObject bullet = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(bulletPrefab, parent.position);
        if (bullet != null)
        {
            AudioManager.PlayAudio(parent.GetComponent<AudioSource>(), sfx_shoot, false);

            GenericAmmo ammo = bullet.GetComponent<GenericAmmo>();
            ammo.SetOwner(owner);
            // Each shell carries damagePerRound, and levels 4 and 5 raise its hit limit from 1 to
            // 2 and 3.
            ammo.damageParam.baseDamage = damagePerRound;
            ammo.maxHitAmount = 1;

            if (level == 4) 
            {
                ammo.maxHitAmount = 2;
            }
            else if (level == 5)
            {
                ammo.maxHitAmount = 3;
            }

            ammo.MoveTo(parent.transform.position + parent.transform.forward * 35f, ammoSpeed, 10.0f);
            // The shell is activated through the IActive event only after its owner, damage and
            // target are set.
            ExecuteEvents.Execute<IActive>(bullet, null,  (x, y) => { x.SetActive(true); });
        }
    }

    [Header("Fixed Time Step")]
    public float overrideFixedTimeStep = 0.002f;
    private float previousFixedTimeStep = 0.015f;
    private bool setPreviousFixedTimeStep = false;
    /// <summary>
    /// Number of frames the drop and the lift each take; it is not in seconds.
    /// </summary>
    private float droptime = 20f;
}
