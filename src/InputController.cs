using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The player's touches (or the mouse) each frame: a press on the left or right half of the
/// screen works that side's flipper, any press is also the hold that aims the cannon. Presses in
/// the bottom YTouchBlack part of the screen are not flipper presses. With canInput off every
/// state reads as released.
/// </summary>
public class InputController : SingleInstance<InputController>
{
    public bool canInput = true;
    /// <summary>
    /// Fraction of the screen height, from the bottom, that takes no flipper presses.
    /// </summary>
    public float YTouchBlack = 0.1f;

    public ControllerType LastKnownInput = ControllerType.Mouse;

    public bool IsPressingLeft { get; private set; }
    public bool IsPressingRight { get; private set; }
    public bool IsPressingLeftDown { get; private set; }
    public bool IsPressingRightDown { get; private set; }
    public bool IsPressingLeftUp { get; private set; }
    public bool IsPressingRightUp { get; private set; }

    public bool IsHolding { get; private set; }
    public bool IsHoldingDown { get; private set; }
    public bool IsHoldingUp { get; private set; }
    public Vector3 BeginPosition { get; private set; }
    public Vector3 HoldPosition { get; private set; }

    public Vector2 CurPressingPosition { get; private set; }
    public int CurrentTouchID { get; private set; }
    public TouchPhase CurTouchPhase { get; private set; }

    /// <summary>
    /// True while the pointer (or the first touch) is over a UI element.
    /// </summary>
    public static bool IsTouchOverUI()
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null)
        {
            return false;
        }
        return Input.touchCount > 0 ? eventSystem.IsPointerOverGameObject(Input.GetTouch(0).fingerId) : eventSystem.IsPointerOverGameObject();
    }

    private void Update()
    {
        bool left = false;
        bool right = false;
        bool holding = false;
        if (canInput)
        {
            if (Input.touchCount > 0)
            {
                LastKnownInput = ControllerType.Mouse;
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch touch = Input.GetTouch(i);
                    if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                    {
                        continue;
                    }
                    ReadPress(touch.position, ref left, ref right);
                }
                Touch first = Input.GetTouch(0);
                CurPressingPosition = first.position;
                CurrentTouchID = first.fingerId;
                CurTouchPhase = first.phase;
                holding = first.phase != TouchPhase.Ended && first.phase != TouchPhase.Canceled;
            }
            else if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
            {
                LastKnownInput = ControllerType.Mouse;
                Vector2 position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                holding = Input.GetMouseButton(0);
                if (holding)
                {
                    ReadPress(position, ref left, ref right);
                }
                CurPressingPosition = position;
                CurrentTouchID = -1;
                CurTouchPhase = Input.GetMouseButtonDown(0) ? TouchPhase.Began : holding ? TouchPhase.Moved : TouchPhase.Ended;
            }
        }

        IsPressingLeftDown = left && !IsPressingLeft;
        IsPressingLeftUp = !left && IsPressingLeft;
        IsPressingRightDown = right && !IsPressingRight;
        IsPressingRightUp = !right && IsPressingRight;
        IsPressingLeft = left;
        IsPressingRight = right;

        IsHoldingDown = holding && !IsHolding;
        IsHoldingUp = !holding && IsHolding;
        IsHolding = holding;
        if (holding)
        {
            HoldPosition = CurPressingPosition;
            if (IsHoldingDown)
            {
                BeginPosition = HoldPosition;
            }
        }
    }

    private void ReadPress(Vector2 position, ref bool left, ref bool right)
    {
        if (position.y <= Screen.height * YTouchBlack)
        {
            return;
        }
        if (position.x < Screen.width / 2f)
        {
            left = true;
        }
        else
        {
            right = true;
        }
    }
}
