/*
 * Holds the serialized references of the layers content prefab. It applies the UI style to the
 * scroll view, the listed texts, the background and the quick loader. LayersPanel reads the public
 * fields to lay out and animate the painted section and the loading section. The layer controllers
 * inside LayerControllerLayout are not styled here.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.LayerPanel
{
    [UsedImplicitly]
    public class LayersPanelContent : MonoBehaviour
    {
        public Image ControllerBg;
        [Header("Stylebles")]
        [SerializeField]
        private ScrollRect _scrollRect;
        [SerializeField]
        private TMP_Text[] _textElements;
        [Space]
        public RectTransform PaintContentOuter;
        public LayerControllerLayout LayerControllerLayout;
        [Space]
        public RectTransform LoadContentOuter;
        public DrawerRect QuickLoaderDrawer;
        public LayersLayout QuickLoaderLayout;

        public void SetTheme(IUiStyle style)
        {
            _scrollRect.StyleScrollRect(style);
            foreach (var textElement in _textElements)
            {
                // Styles each listed text while keeping its own size.
                textElement.StyleTextKeepSize();
            }
            
            ControllerBg.color = style.UiLight;
            QuickLoaderDrawer.SetTheme(style);
            QuickLoaderLayout.SetTheme(style);
        }
    }
}
