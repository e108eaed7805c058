/*
 * Supplies pan and rotation speed settings and a DOTween Ease mode for navigation handlers.
 */
using DG.Tweening;

namespace Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers
{
    public interface INavigationHandlerSettings
    {
        float PanSpeedMultiplier { get; }
        float HorizontalRotationSpeed { get; }
        float VerticalRotationSpeed { get; }
        float RotationSpeed { get; }
        Ease EaseMode { get; }
    }
}
