/*
 * Buttons of the pause dialog: close, restart or exit.
 */
namespace Assets.Scripts.Scenes
{
    public enum PauseDialogButton
    {
        Close,
        Restart,
        Exit
    }
}
