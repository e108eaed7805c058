/*
 * Drives the widgets section of the preferences modal: the logo image and size, the map ruler
 * units and theme, and the north arrow style. Init wires the buttons and dropdowns, applies the
 * saved preferences to the controls and live widgets, then styles everything. Each change is
 * written to ApplicationSettings.UserPreferences and pushed to the widget reached through the UI
 * manager; the ruler and north arrow are only updated while their layout setting is open. Logo
 * images arrive either from a local file path or as bytes through BrowserBridge events. Two
 * counters track how many files a browser import is expected to deliver, so the handlers can be
 * detached after the last one.
 */
using System;
using System.IO;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Models.ApplicationSettings.UserPreferences;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Size = Dorvorio.Core.Utils.Size;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences.Categories
{
    public class WidgetsPrefCat : MonoBehaviour
    {
        [SerializeField] private ScrollRect _scrollRect;
        
        [Header("Logo widget")]
        [SerializeField] private Button _imageButton;
        [SerializeField] private ImageFitter _image;

        [Space]
        [SerializeField] private RadioButtonGroup _sizeButtonGroup;
        [SerializeField] private Button _smallBtn;
        [SerializeField] private Button _medBtn;
        [SerializeField] private Button _largeBtn;

        [Header("Ruler widget")]
        [SerializeField] private TMP_Dropdown _mapRulerUnits;
        [SerializeField] private TMP_Dropdown _mapRulerTheme;

        [Header("North arrow widget")]
        [SerializeField] private TMP_Dropdown _northArrowStyle;
        
        [Header("Stylables")]
        [SerializeField] private TextMeshProUGUI[] _textTmpElements;
        [SerializeField] private TMP_Text[] _subHeaders;
        [SerializeField] private Image[] _scrollIndicators;
        
        /// <summary>
        /// Both counters are reset at the start of each import. _numberOfFilesToLoad comes from
        /// BrowserBridge, and the handlers are removed once the loaded count equals it.
        /// </summary>
        private int _numberOfFilesToLoad;
        private int _numberOfFilesLoaded;
        
        /// <summary>
        /// The widgets are looked up on every access, so they reflect whatever the UI manager holds
        /// at that moment.
        /// </summary>
        private LogoWidget LogoWidget => AppManagers.UiManager.Instance.UiContainer.Widgets.Logo;
        private MapRulerWidget MapRulerWidget => AppManagers.UiManager.Instance.UiContainer.Widgets.MapRuler;
        private NorthArrowWidget NorthArrowWidget => AppManagers.UiManager.Instance.UiContainer.Widgets.NorthArrow;

        public void Init()
        {
            _imageButton.onClick.AddListener(ImportImage);
            
            // The buttons map to indices 0, 1 and 2, and the handler casts the chosen index
            // straight to Size. The button order must therefore follow the numeric values of Size.
            _sizeButtonGroup.Init(new[] {_smallBtn, _medBtn, _largeBtn}, null, 0);
            _sizeButtonGroup.OnValueChanged += (index) => SetSize((Size) index);
            
            // Each Refresh call fills the dropdown's options and applies the saved index before
            // the user can change it.
            RefreshRulerUnits(ApplicationSettings.UserPreferences.MapRulerUnit);
            RefreshRulerTheme(ApplicationSettings.UserPreferences.RulerTheme);
            RefreshNorthArrowStyle(ApplicationSettings.UserPreferences.NorthArrowStyle);

            _mapRulerUnits.onValueChanged.AddListener(RefreshRulerUnits);
            _mapRulerTheme.onValueChanged.AddListener(RefreshRulerTheme);
            _northArrowStyle.onValueChanged.AddListener(RefreshNorthArrowStyle);
            
            // Passing save as false means loading the stored logo and size does not write them
            // back to preferences.
            SetImage(ApplicationSettings.UserPreferences.LoadLogoWidget(), false);
            SetSize(ApplicationSettings.UserPreferences.LogoWidgetSize, false);
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }
        
        public void SetTheme(IUiStyle style)
        {
            _scrollRect.StyleScrollRect(style, false);
            // AutoHide hides each scrollbar when the content fits in the view.
            _scrollRect.horizontalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            _scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            
            _mapRulerUnits.StyleDropdown(style, DropdownStyle.Regular);
            _mapRulerTheme.StyleDropdown(style, DropdownStyle.Regular);
            _northArrowStyle.StyleDropdown(style, DropdownStyle.Regular);
            
            _imageButton.StyleButton(style, SelectableStyle.Dark, true);
            _textTmpElements.StyleText(TextType.Regular);
            _subHeaders.StyleText(TextType.Header3);
            
            _sizeButtonGroup.SetTheme(style);
            
            foreach (var indicator in _scrollIndicators)
            {
                indicator.color = style.UiMedium;
            }
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            // Reloads the saved logo each time the panel is shown. The size is reapplied through
            // CallNextFrame rather than immediately.
            _image.Sprite = ApplicationSettings.UserPreferences.LoadLogoWidget();

            InputHandler.Instance.CallNextFrame(() =>
            {
                SetSize(ApplicationSettings.UserPreferences.LogoWidgetSize, false);
            }, 1);
        }

        private void SetImage(Sprite image, bool save = true)
        {
            _image.Sprite = image;
            
            // The widget may be absent, in which case only the preview changes.
            LogoWidget?.SetImage(image);
            
            if (save)
            {
                // Only the sprite's texture is stored in preferences.
                ApplicationSettings.UserPreferences.LogoWidgetImage = image.texture;
            }
            
            // Reapplies the saved size through CallNextFrame, so the preview width is set again
            // after the new image.
            DirtyLogoSize();
        }

        private void ImportImage()
        {
            _numberOfFilesLoaded = 0;
            _numberOfFilesToLoad = 0;
            
            // Handlers are attached before the import starts, so BrowserBridge events from this
            // import reach them. ResetBrowserBridge detaches them again.
            FindObjectOfType<BrowserBridge>().OnGotNumberOfFiles += SetNumberOfFiles;
            FindObjectOfType<BrowserBridge>().OnFileImported += SetImageFromBytes;

            // LoadImageFromPath is the callback for a path result. Bytes delivered through
            // BrowserBridge go to SetImageFromBytes instead.
            PlatformSpecificCodeSwitcher.ImportImage(LoadImageFromPath);
        }

        private void SetNumberOfFiles(int count)
        {
            _numberOfFilesToLoad = count;
        }

        private void DirtyLogoSize()
        {
            InputHandler.Instance.CallNextFrame(() =>
            {
                SetSize(ApplicationSettings.UserPreferences.LogoWidgetSize, false);
            }, 1);
        }

        private void SetSize(Size size, bool save = true)
        {
            LogoWidget?.SetSize(size);
            
            // The preview width comes from the widget's Sizes table for the chosen size.
            _image.Width = LogoWidget.Sizes[size];
            
            if (save)
            {
                ApplicationSettings.UserPreferences.LogoWidgetSize = size;
            }
            
            // Forces the scroll content layout to update now rather than later in the frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollRect.content);
        }

        private void LoadImageFromPath(bool canceled, string filePath)
        {
            // A cancel or a missing file leaves the current logo unchanged.
            if (canceled || !File.Exists(filePath))
            {
                return;
            }

            string fileName = Path.GetFileName(filePath);
            var bytes = File.ReadAllBytes(filePath);
            
            SetImageFromBytes(bytes, fileName);
        }

        private void SetImageFromBytes(byte[] imgData, string fileName)
        {
            // The file is counted before the comparison, so the handlers are removed right after
            // the last expected file. For example, with 2 files announced, the second call raises
            // the count to 2 and triggers the reset. Each file replaces the logo, so the last one
            // is what remains.
            _numberOfFilesLoaded++;

            SetImage(imgData.LoadTextureFromBytes().GetSprite());
            
            if (_numberOfFilesLoaded == _numberOfFilesToLoad)
            {
                ResetBrowserBridge();
            }
        }

        private void ResetBrowserBridge()
        {
            _numberOfFilesLoaded = 0;
            _numberOfFilesToLoad = 0;
            
            FindObjectOfType<BrowserBridge>().OnGotNumberOfFiles -= SetNumberOfFiles;
            FindObjectOfType<BrowserBridge>().OnFileImported -= SetImageFromBytes;
        }


        private void RefreshRulerUnits(int index)
        {
            // Listeners are removed while the options and value are set, so assigning value does
            // not call this method again. The listener is restored at the end.
            _mapRulerUnits.onValueChanged.RemoveAllListeners();
            _mapRulerUnits.SetOptions(Enum.GetNames(typeof(RulerExtensions.Units)));
            _mapRulerUnits.value = index;
            ApplicationSettings.UserPreferences.MapRulerUnit = index;
            // The ruler is only redrawn while its widget is open; the preference is saved either
            // way.
            if (ApplicationSettings.UserSettings.WidgetLayoutSettings.MapRuler.Open)
            {
                MapRulerWidget?.UpdateRulers();
            }
            _mapRulerUnits.onValueChanged.AddListener(RefreshRulerUnits);
        }
        
        private void RefreshRulerTheme(int index)
        {
            _mapRulerTheme.onValueChanged.RemoveAllListeners();
            // Index 0 is Standard and 1 is Alternative. The saved preference keeps only the index.
            _mapRulerTheme.SetOptions(new string[] {"Standard", "Alternative"} );
            _mapRulerTheme.value = index;
            ApplicationSettings.UserPreferences.RulerTheme = index;
            if (ApplicationSettings.UserSettings.WidgetLayoutSettings.MapRuler.Open)
            {
                MapRulerWidget?.UpdateRulers();
            }
            _mapRulerTheme.onValueChanged.AddListener(RefreshRulerTheme);
        }
        
        private void RefreshNorthArrowStyle(int index)
        {
            _northArrowStyle.onValueChanged.RemoveAllListeners();
            // Five styles, indices 0 to 4; the index is stored and passed straight to UpdateImage.
            _northArrowStyle.SetOptions(new string[] {"Style 1", "Style 2", "Style 3", "Style 4", "Style 5"} );
            _northArrowStyle.value = index;
            ApplicationSettings.UserPreferences.NorthArrowStyle = index;
            if (ApplicationSettings.UserSettings.WidgetLayoutSettings.NorthArrow.Open)
            {
                NorthArrowWidget?.UpdateImage(index);
            }
            _northArrowStyle.onValueChanged.AddListener(RefreshNorthArrowStyle);
        }
    }
}
