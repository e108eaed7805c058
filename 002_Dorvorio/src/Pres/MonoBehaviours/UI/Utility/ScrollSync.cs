/*
 * Makes one ScrollRect follow another's vertical scrolling: while enabled, it listens to the
 * source's value changes and copies the normalized y position onto the target. The link is one-way
 * and the horizontal position is not copied. The listener is removed on disable, and a missing
 * source or target leaves the other untouched.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    public class ScrollSync : MonoBehaviour
    {
        [Tooltip("The main ScrollRect that the user controls.")]
        [SerializeField]
        private ScrollRect sourceScrollRect;

        [Tooltip("The ScrollRect that will mimic the source's scrolling.")]
        [SerializeField]
        private ScrollRect targetScrollRect;

        private void OnEnable()
        {
            if (sourceScrollRect != null)
            {
                sourceScrollRect.onValueChanged.AddListener(OnSourceScrolled);
            }
        }

        private void OnDisable()
        {
            if (sourceScrollRect != null)
            {
                sourceScrollRect.onValueChanged.RemoveListener(OnSourceScrolled);
            }
        }

        private void OnSourceScrolled(Vector2 newPosition)
        {
            if (targetScrollRect != null)
            {
                targetScrollRect.verticalNormalizedPosition = newPosition.y;
            }
        }
    }
}
