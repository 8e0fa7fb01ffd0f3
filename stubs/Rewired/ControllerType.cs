// Stand-in for the Rewired input library (namespace Rewired): the ControllerType values the game compares its last-used input with.
namespace Rewired
{
    public enum ControllerType
    {
        Mouse,
        Joystick
    }
}
