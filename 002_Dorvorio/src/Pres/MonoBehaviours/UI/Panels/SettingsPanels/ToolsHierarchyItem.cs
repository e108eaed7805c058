/*
 * Drives one row of the tools hierarchy: Init shows the tool's name and a type-specific icon, then
 * builds a menu with a header, a separator and a Delete action. A single options popup is shared
 * by every row through a static field, and each row registers its own menu trigger with it once.
 * When that trigger fires, SetOptions fills the popup with this row's options. The menu button
 * fades in while the row is hovered and fades out when the pointer leaves.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.SettingsPanels
{
    /// <summary>
    /// An item in the hierarchy.
    /// </summary>
    public class ToolsHierarchyItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image _icon;
        
        [SerializeField] private TMP_Text _label;
        
        [Space]
        [SerializeField] private Button _menuButton;
        [SerializeField] private ClickHandler _menuTrigger;
        [SerializeField] private FadeableElement _menuFader;
        
        [Header("Sprites")]
        [SerializeField] private Sprite _polygonSprite;
        [SerializeField] private Sprite _rulerSprite;
        [SerializeField] private Sprite _radiusRulerSprite;
        [Space]
        [SerializeField] private Sprite _editSprite;
        [SerializeField] private Sprite _deleteSprite;

        /// <summary>
        /// Static, so every row looks up and uses the same popup instance.
        /// </summary>
        private static OptionsPopup _optionsPopup;
        /// <summary>
        /// Rebuilt on every Init, so the header shows the name the tool had at that moment.
        /// </summary>
        private IMenuRow[] _options;

        /// <summary>
        /// Per-row guard so that calling Init again does not register the trigger twice.
        /// </summary>
        private bool _baseInited;
        
        private void BaseInit()
        {
            if (_baseInited)
                return;

            _baseInited = true;
            
            _optionsPopup = UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>();
            // SetOptions is handed over with this row's trigger, so the shared popup can be filled
            // with this row's options.
            _optionsPopup.AddTrigger(_menuTrigger, SetOptions);
        }
        
        public ToolsHierarchyItem Init(ToolObject tool)
        {
            BaseInit();
            
            // The menu button starts hidden without animation, and hover then fades it in.
            _menuFader.HideImmediate();
            
            _label.text = tool.Name.Value;
            
            var deleteWarning = UiManager.Instance.Canvases.MainCanvas.DeleteWarning;

            // An unlisted tool type throws before the options are built, so Init fails for it.
            _icon.sprite = tool.ToolType switch
            {
                ToolType.Polygon => _polygonSprite,
                ToolType.LinearRuler => _rulerSprite,
                ToolType.RadiusRuler => _radiusRulerSprite,
                _ => throw new ArgumentOutOfRangeException()
            };

            _options = new IMenuRow[]
            {
                new MenuRowText(tool.Name.Value, MenuRowTextType.Header),
                new MenuRowSpacing(SpacingType.SeparatorLine),
                new LabeledAction("Delete", _deleteSprite,
                    () => deleteWarning.SetWarning(_optionsPopup.RectTr(), tool.DeleteTool)
                )
            };
            
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _label.StyleText();
            _menuButton.SetSelectableColors(SelectableStyle.Icon);
        }

        private void SetOptions()
        {
            // Opens the shared popup with this row's menu, aligned right.
            _optionsPopup.Init(_options, Alignment.Right, 130f);
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            // The menu button stays visible only while the pointer is over the row.
            _menuFader.Show();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _menuFader.Hide();
        }
    }
}
