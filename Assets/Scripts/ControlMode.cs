/*
 * Control modes from the settings dialog, in the order of ControlModeMarks.
 */
namespace Assets.Scripts
{
    public enum ControlMode
    {
        Buttons,
        Acceleration
    }
}
