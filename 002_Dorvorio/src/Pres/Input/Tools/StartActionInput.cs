/*
 * Chooses whether a tool action starts on button press or on release.
 */
namespace Dorvorio.Pres.Input.Tools
{
    public enum StartActionInput
    {
        OnPress,
        OnRelease,
    }
}
