using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One of the ship's flippers. Pressing its side of the screen swings the paddle and kicks every
/// ball touching it away from the kick anchor, through the ball's point of contact. Both flippers
/// pressed within maxWaitForPartnerFrame frames count as a double press, which sends a ball lying
/// between them straight along the midline.
/// </summary>
public class FlipperPhysicalLogic : MonoBehaviour, IActive
{
    public delegate void FlipperBallEvent(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot);

    /// <summary>
    /// A ball was kicked by a press.
    /// </summary>
    public static event FlipperBallEvent OnFlipperHitBall;
    /// <summary>
    /// A ball started touching a flipper.
    /// </summary>
    public static event FlipperBallEvent OnFlipperTouchBall;
    /// <summary>
    /// A ball stopped touching a flipper.
    /// </summary>
    public static event FlipperBallEvent OnFlipperLoseBall;
    public static event System.Action<FlipperPhysicalLogic, ShipItemSlot> OnFlipperPressed;
    public static event System.Action OnBothFlippersPressed;
    /// <summary>
    /// Raised once a press has waited maxWaitForPartnerFrame frames without the other flipper.
    /// </summary>
    public static event System.Action OnSingleFlippersPressed;

    /// <summary>
    /// Time of the last kick of any flipper; the ball's automatic bounces wait a second after it.
    /// </summary>
    public static float _lastKickBallTime = -99f;

    /// <summary>
    /// The earlier press of a possible double press, still waiting for the other flipper.
    /// </summary>
    static FlipperPhysicalLogic waitingForPartner;

    public ShipItemSlot slot;
    /// <summary>
    /// The paddle's pivot.
    /// </summary>
    public Transform anchor;
    /// <summary>
    /// Kicks leave along the line from this point through the ball.
    /// </summary>
    public Transform kickAnchor;
    public float pressedAngle = 50f;
    public float rotateSpeed = 1200f;
    public float kickBallSpeed = 40f;
    /// <summary>
    /// Gap under which a ball or zombie counts as touching the paddle.
    /// </summary>
    public float touchDistance = 0.2f;
    public int maxWaitForPartnerFrame = 6;
    /// <summary>
    /// An inverted flipper answers the other side of the screen.
    /// </summary>
    public bool inverted;
    public bool enableMidlineKick = true;

    protected Collider m_Collider;
    protected Quaternion restRotation;
    protected bool isPressed;
    protected bool isActive = true;
    protected bool motorEnabled = true;
    protected int pressFrame;
    protected readonly List<PinballPhysicalLogic> touchingBalls = new List<PinballPhysicalLogic>();
    readonly Collider[] candidates = new Collider[32];
    readonly Collider[] contacts = new Collider[16];

    public FlipperBallDirectionIndicator DirectionIndicator { get; private set; }
    public bool IsPressed { get { return isPressed; } }
    public List<PinballPhysicalLogic> TouchingBalls { get { return touchingBalls; } }

    /// <summary>
    /// Direction of a kick: from the kick anchor through the ball, flat on the ground.
    /// </summary>
    public static Vector3 GetKickDirection(Vector3 kickAnchorPosition, Vector3 ballPosition)
    {
        Vector3 direction = ballPosition - kickAnchorPosition;
        direction.y = 0f;
        return direction.normalized;
    }

    protected virtual void Awake()
    {
        m_Collider = GetComponent<Collider>();
        Transform pivot = anchor != null ? anchor : transform;
        restRotation = pivot.localRotation;
        if (kickAnchor == null)
            kickAnchor = pivot;
        DirectionIndicator = GetComponentInChildren<FlipperBallDirectionIndicator>(true);
    }

    protected virtual void OnDisable()
    {
        Release();
        touchingBalls.Clear();
        if (waitingForPartner == this)
            waitingForPartner = null;
    }

    public void SetActive(bool active)
    {
        isActive = active;
        if (!active)
            Release();
    }

    public bool IsActivated { get { return isActive; } }

    /// <summary>
    /// A flipper without its motor ignores presses and keeps still.
    /// </summary>
    public void EnableMotor(bool enable)
    {
        motorEnabled = enable;
        if (!enable)
            Release();
    }

    protected virtual void Update()
    {
        InputController input = SingleInstance<InputController>.Instance;
        if (input != null && input.canInput)
        {
            bool leftSide = (slot == ShipItemSlot.left) != inverted;
            if (leftSide ? input.IsPressingLeftDown : input.IsPressingRightDown)
                Press();
            else if (leftSide ? input.IsPressingLeftUp : input.IsPressingRightUp)
                Release();
        }

        if (waitingForPartner == this && Time.frameCount - pressFrame > maxWaitForPartnerFrame)
        {
            waitingForPartner = null;
            if (OnSingleFlippersPressed != null)
                OnSingleFlippersPressed();
        }

        Transform pivot = anchor != null ? anchor : transform;
        float angle = slot == ShipItemSlot.left ? -pressedAngle : pressedAngle;
        Quaternion target = isPressed ? restRotation * Quaternion.Euler(0f, angle, 0f) : restRotation;
        pivot.localRotation = Quaternion.RotateTowards(pivot.localRotation, target, rotateSpeed * Time.deltaTime);
    }

    protected virtual void FixedUpdate()
    {
        UpdateTouchingBalls();
    }

    /// <summary>
    /// Swings the paddle and kicks the balls touching it. A press while already pressed does
    /// nothing.
    /// </summary>
    public void Press()
    {
        if (isPressed || !isActive || !motorEnabled)
            return;
        isPressed = true;
        pressFrame = Time.frameCount;

        UpdateTouchingBalls();
        for (int i = touchingBalls.Count - 1; i >= 0; i--)
            KickBall(touchingBalls[i], GetKickDirection(kickAnchor.position, touchingBalls[i].transform.position));

        if (OnFlipperPressed != null)
            OnFlipperPressed(this, slot);

        FlipperPhysicalLogic partner = waitingForPartner;
        if (partner != null && partner != this && partner.slot != slot && pressFrame - partner.pressFrame <= maxWaitForPartnerFrame)
        {
            waitingForPartner = null;
            if (enableMidlineKick && partner.enableMidlineKick)
                KickAlongMidline(partner);
            if (OnBothFlippersPressed != null)
                OnBothFlippersPressed();
        }
        else
        {
            waitingForPartner = this;
        }
    }

    public void Release()
    {
        isPressed = false;
    }

    /// <summary>
    /// Sends the balls lying between both flippers straight out from the middle of the two kick
    /// anchors.
    /// </summary>
    protected void KickAlongMidline(FlipperPhysicalLogic partner)
    {
        Vector3 middle = (kickAnchor.position + partner.kickAnchor.position) * 0.5f;
        Vector3 midline = Vector3.Cross(partner.kickAnchor.position - kickAnchor.position, Vector3.up).normalized;
        for (int i = 0; i < touchingBalls.Count; i++)
        {
            PinballPhysicalLogic ball = touchingBalls[i];
            if (!ball.IsAtCenterOfBothFlippers)
                continue;
            // The midline points to the side of the flippers the balls are kicked to.
            if (Vector3.Dot(midline, ball.transform.position - middle) < 0f)
                midline = -midline;
            KickBall(ball, midline);
        }
    }

    protected void KickBall(PinballPhysicalLogic ball, Vector3 direction)
    {
        ball.MyRigidBody.velocity = direction * kickBallSpeed;
        _lastKickBallTime = Time.time;
        if (OnFlipperHitBall != null)
            OnFlipperHitBall(this, ball, slot);
    }

    /// <summary>
    /// Whether the collider lies within touchDistance of the paddle.
    /// </summary>
    public bool IsTouching(Collider other)
    {
        Bounds bounds = other.bounds;
        float radius = Mathf.Max(bounds.extents.x, bounds.extents.z) + touchDistance;
        int n = Physics.OverlapSphereNonAlloc(bounds.center, radius, contacts, 1 << gameObject.layer);
        for (int i = 0; i < n; i++)
        {
            if (contacts[i] == m_Collider)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The colliders of the given layers touching the paddle.
    /// </summary>
    public List<Collider> GetTouchingColliders(int layerMask)
    {
        List<Collider> result = new List<Collider>();
        if (m_Collider == null)
            return result;
        Bounds bounds = m_Collider.bounds;
        int n = Physics.OverlapSphereNonAlloc(bounds.center, bounds.extents.magnitude + touchDistance, candidates, layerMask);
        for (int i = 0; i < n; i++)
        {
            if (candidates[i] != m_Collider && IsTouching(candidates[i]))
                result.Add(candidates[i]);
        }
        return result;
    }

    /// <summary>
    /// Refreshes the touching balls, raising the touch and lose events for the changes, and marks
    /// a ball touching both flippers as lying at their centre.
    /// </summary>
    protected void UpdateTouchingBalls()
    {
        List<Collider> touching = GetTouchingColliders(GlobalSettings.ballLayer);
        for (int i = touchingBalls.Count - 1; i >= 0; i--)
        {
            PinballPhysicalLogic ball = touchingBalls[i];
            if (ball == null || !ball.gameObject.activeInHierarchy || !touching.Contains(ball.GetComponent<Collider>()))
            {
                touchingBalls.RemoveAt(i);
                if (ball != null)
                {
                    ball.IsAtCenterOfBothFlippers = false;
                    if (OnFlipperLoseBall != null)
                        OnFlipperLoseBall(this, ball, slot);
                }
            }
        }
        for (int i = 0; i < touching.Count; i++)
        {
            PinballPhysicalLogic ball = touching[i].GetComponent<PinballPhysicalLogic>();
            if (ball == null)
                continue;
            if (!touchingBalls.Contains(ball))
            {
                touchingBalls.Add(ball);
                if (OnFlipperTouchBall != null)
                    OnFlipperTouchBall(this, ball, slot);
            }
            ball.IsAtCenterOfBothFlippers = IsTouchedByBothFlippers(ball);
        }
    }

    bool IsTouchedByBothFlippers(PinballPhysicalLogic ball)
    {
        foreach (FlipperPhysicalLogic flipper in FindObjectsOfType<FlipperPhysicalLogic>())
        {
            if (flipper.slot != slot && flipper.touchingBalls.Contains(ball))
                return true;
        }
        return false;
    }
}
