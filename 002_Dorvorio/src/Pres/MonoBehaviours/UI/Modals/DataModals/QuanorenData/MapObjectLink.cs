/*
 * Displays one map object as an icon and name, with two hover-revealed buttons that focus the
 * camera on the object or open its info panel. BaseInit wires the hover and click handlers once.
 * Each Init call then swaps in the object's data and the two actions those handlers call, so a row
 * can be re-bound without stacking listeners. SetTheme colors the icon, the button previews and
 * the button background from a UI style.
 */
using System;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Dorvorio.Pres.MonoBehaviours.UI.Components;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.QuanorenData
{
    public class MapObjectLink : HoverHandler
    {
        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _label;

        [Space]
        [SerializeField] private Image _positionButtonPreview;
        [SerializeField] private Image _infoButtonPreview;

        [Space]
        [SerializeField] private FadeableElement _buttonsFader;
        [SerializeField] private Image _buttonsBg;
        [SerializeField] private Button _positionButton;
        [SerializeField] private Button _infoPanelButton;


        private Action GoToPosition;
        private Action OpenInfoPanel;

        /// <summary>
        /// Set by the first BaseInit, so repeated Init calls do not add a second pair of click
        /// listeners.
        /// </summary>
        private bool _baseInited;
        private void BaseInit()
        {
            if (_baseInited) return;
            _baseInited = true;

            OnHoverEnter = _buttonsFader.Show;
            OnHoverExit = _buttonsFader.Hide;

            // The listeners read the action fields at click time, so a later Init retargets both
            // buttons without touching their listeners.
            _positionButton.onClick.AddListener(() => GoToPosition?.Invoke());
            _infoPanelButton.onClick.AddListener(() => OpenInfoPanel?.Invoke());
        }

        public void Init(MapObject mapObject)
        {
            BaseInit();
            _icon.sprite = mapObject.Sprite;
            _label.text = mapObject.Name;

            GoToPosition = () => CameraManager.Instance.FocusMapObject(mapObject);
            OpenInfoPanel = () => InfoPanel.OpenInfoPanel(mapObject, false);

            // A re-bound row starts with its buttons hidden, whatever the previous hover state
            // was.
            _buttonsFader.HideImmediate();
        }

        public void SetTheme(IUiStyle style)
        {
            _icon.color = style.IconColor;
            _label.StyleTextKeepSize();
            // The previews use the icon color at half alpha.
            _positionButtonPreview.color = style.IconColor.Alpha(0.5f);
            _infoButtonPreview.color = style.IconColor.Alpha(0.5f);

            _positionButton.SetSelectableColors(SelectableStyle.Icon);
            _infoPanelButton.SetSelectableColors(SelectableStyle.Icon);

            _buttonsBg.color = style.Button;
        }
    }
}
