/*
 * While the color editor is mapping layers, hovering this button shows a highlight in the theme's
 * active primary color and darkens its label. Leaving the button makes the highlight transparent
 * and turns the label white. Both are skipped when this section is the active one.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorScheme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio
{
    public class ButtonColorSectionDrawer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private ColorSectionOptionDrawer _colorSectionOptionDrawer;
        [SerializeField] private PlainDrawerRect _plainDrawerRect;
        

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!CanInteractWithColor())
                return;

            ApplyChildImageAlpha(1f);
            ApplyDarkLabelColor();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!CanInteractWithColor())
                return;

            ApplyChildImageAlpha(0f);
            // Unlike entry, exit sets plain white with no theme lookup.
            _plainDrawerRect.Label.color = Color.white;
        }
        
        /// <summary>
        /// All five checks must pass. The last one leaves the active section's look unchanged,
        /// because its option drawer reports itself as the active drawer.
        /// </summary>
        private bool CanInteractWithColor()
        {
            return      ColorManager.Instance != null
                        && _colorSectionOptionDrawer != null
                        && _plainDrawerRect != null
                        && ColorManager.Instance.ColorDataModalState == ColorDataModalState.MappingLayers
                        && _colorSectionOptionDrawer.GetActiveColorSectionDrawer() != _colorSectionOptionDrawer;
        }

        private void ApplyChildImageAlpha(float alpha)
        {
            // The highlight is the first child of this object's parent. This can be this object
            // itself when it sits at index 0.
            var childImage = transform?.parent?.GetChild(0)?.GetComponent<Image>();
            if (childImage != null && ApplicationSettings.Theme?.UiStyle?.UiActivePrimary != null)
            {
                // Only alpha changes, so the hue is kept: 1 shows the color solid and 0 hides it.
                childImage.color = ColorTools.Alpha(ApplicationSettings.Theme.UiStyle.UiActivePrimary, alpha);
            }
        }

        private void ApplyDarkLabelColor()
        {
            if (_plainDrawerRect?.Label != null && ApplicationSettings.Theme?.UiStyle?.UiDark != null)
            {
                _plainDrawerRect.Label.color = ApplicationSettings.Theme.UiStyle.UiDark;
            }
        }
    }
}
