/*
 * Relays flipper (staff) type changes from the public OnSwitch methods to the static OnSwitchStaff
 * event, tagged with this component's slot. At stage 0 it resets both slots to the normal staff.
 * One second after the battle begins, it triggers the arm's change-staff animation and plays a
 * particle on this object. Its BattleController subscriptions last only while the component is
 * enabled.
 */
using UnityEngine;

/// <summary>
/// Control staff switching events. Toggle this component on indivisual staff to use it.
/// </summary>
public class StaffGameLogic : MonoBehaviour
{
    /// <summary>
    /// The tripper this logic is bound to.
    /// </summary>
    public ShipItemSlot slot;

    /// <summary>
    /// The animation of ship's arm.
    /// </summary>
    Animator shipArmAnim;
    /// <summary>
    /// A timer to determine when to start play changing staff animation.
    /// </summary>
    float playChangeStaffTimer;
    /// <summary>
    /// Playing for how much time when the game starts.
    /// </summary>
    float playChangeStaffTime = 1f;
    /// <summary>
    /// Particle started to play when changing staffs.
    /// </summary>
    public GameObject particleChangeStaff;

    public delegate void StaffEvent(StaffTypes type, ShipItemSlot slot);

    /// <summary>
    /// Register to the event to handle stuffs after staff switched - include updating ship vars, updating environment logic, playing event animation, ect.
    /// </summary>
    public static event StaffEvent OnSwitchStaff;

    void OnEnable()
    {
        BattleController.OnStageStart += HandleOnLevelStart;
        BattleController.OnBattleBegan += HandleOnBattleBegan;
    }

    private void HandleOnBattleBegan()
    {
        // Start playing staff changing animation.
        playChangeStaffTimer = playChangeStaffTime;
    }

    void OnDisable()
    {
        BattleController.OnStageStart -= HandleOnLevelStart;
        BattleController.OnBattleBegan -= HandleOnBattleBegan;
    }

    void Awake()
    {
        // The Animator is taken from this object's grandparent, so the component must sit two
        // levels below it.
        shipArmAnim = this.transform.parent.parent.GetComponent<Animator>();
    }

    /// <summary>
    /// A timer value of zero means idle. Set to 1 when the battle begins, it falls by each frame's
    /// deltaTime, fires once on the first negative frame, and is then reset to 0.
    /// </summary>
    void Update()
    {
        // After the delay playing staff changing animation.
        if (playChangeStaffTimer > 0)
            playChangeStaffTimer -= Time.deltaTime;
        else if (playChangeStaffTimer < 0)
        {
            shipArmAnim.SetTrigger("trigChangeStaff");

            // Play changing staff flipped particle.
            GameObject go = Instantiate(particleChangeStaff, this.transform.position, particleChangeStaff.transform.rotation);
            // Parented and zeroed so the particle follows this staff.
            go.transform.SetParent(this.transform);
            go.transform.localPosition = Vector3.zero;

            playChangeStaffTimer = 0f;
        }
    }

    /// <summary>
    /// Swicth the current staff of rigid staff ship.
    /// </summary>
    /// <param name="staff"></param>
    public void SwitchStaff(StaffTypes staff, ShipItemSlot slot)
    {
        // Nothing happens when no handler is registered.
        if (OnSwitchStaff != null)
            OnSwitchStaff(staff, slot);
    }

    public void OnSwitchNoMagicFlipper()
    {
        // The three flipper methods take no arguments and always use this component's own slot.
        SwitchStaff(StaffTypes.normal, slot);
    }

    public void OnSwitchFireFlipper()
    {
        SwitchStaff(StaffTypes.fire, slot);
    }

    public void OnSwitchIceFlipper()
    {
        SwitchStaff(StaffTypes.ice, slot);
    }

    void HandleOnLevelStart(int curLevel)
    {
        if (curLevel == 0) // game start
        {
            // Casts 0 and 1 to ShipItemSlot to cover the first two slots; every enabled instance
            // does this, so each one raises two events.
            for (int i = 0; i < 2; i++)
            {
                SwitchStaff(StaffTypes.normal, (ShipItemSlot)(i));
            }
        }

    }
}
