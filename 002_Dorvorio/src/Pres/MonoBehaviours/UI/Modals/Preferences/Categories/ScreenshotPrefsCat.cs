/*
 * Binds the screenshot section of the preferences modal to the ScreenshotManager found under the
 * scene object named Managers. Init must be called before anything else. It locates the manager,
 * copies the saved export path and file name into the manager's config, sets the toggles from
 * preferences, wires the inputs, creates one row per configured resolution and fills the path
 * field. After that, the name, path and watermark handlers write to both the manager config and
 * ApplicationSettings.UserPreferences, so the live capture settings and the saved choices change
 * together.
 */
using System.Linq;
using AlmostEngine.Screenshot;
using Dorvorio.Models.ApplicationSettings.UserPreferences;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences.Categories
{
    public class ScreenshotPrefsCat : MonoBehaviour
    {
        [SerializeField] private Toggle _watermarkToggle;
        [SerializeField] private TMP_Text _watermarkText;
        [SerializeField] private Toggle _coordinatesFrameToggle;
        [SerializeField] private TMP_Text _coordinatesFrameText;
        
        [Space]
        [SerializeField] private LabeledElement _nameInput;
        [SerializeField] private LabeledElement _pathInput;
        [SerializeField] private Button _browseButton;

        [Space]
        [SerializeField] private Transform _resolutionsList;
        [SerializeField] private ScrollRect _resolutionsListScrollRect;
        [SerializeField] private Image[] _scrollRectIndicators;
        
        public ResolutionRowPrefab _resolutionRowPrefab;
        
        private ScreenshotManager _screenshotMan;

        public void Init()
        {
            // Requires a scene object named Managers that has a ScreenshotManager among its
            // children.
            _screenshotMan = GameObject.Find("Managers").GetComponentInChildren<ScreenshotManager>();
            UserPreferences prefs = ApplicationSettings.UserPreferences;
            // A saved export path switches the manager to a custom folder. Without one, the
            // manager's configured destination stays as it is.
            if (prefs.ScreenshotExportPath != null)
            {
                _screenshotMan.m_Config.m_DestinationFolder = ScreenshotNameParser.DestinationFolder.CUSTOM_FOLDER;
                _screenshotMan.m_Config.m_RootedPath = prefs.ScreenshotExportPath;
            }

            // The saved name overrides the configured file name only when one exists.
            if (prefs.ScreenshotName != null)
            {
                _screenshotMan.m_Config.m_FileName = prefs.ScreenshotName;
            }

            _watermarkToggle.isOn = prefs.ScreenshotIncludeWatermark;
            _coordinatesFrameToggle.isOn = prefs.ScreenshotIncludeRulerFrame;
            
            _watermarkToggle.onValueChanged.AddListener(ToggleWatermarkOverlay);
            // The ruler frame choice is only stored in preferences; unlike the watermark toggle,
            // no manager setting changes here.
            _coordinatesFrameToggle.onValueChanged.AddListener((isOn) =>
            {
                prefs.ScreenshotIncludeRulerFrame = isOn;
            });

            // Shows the config value, which after the steps above is the saved name if one
            // existed.
            _nameInput.InputFieldTmp.text = _screenshotMan.m_Config.m_FileName;
            _nameInput.InputFieldTmp.onEndEdit.AddListener(SetName);
            _pathInput.InputFieldTmp.onEndEdit.AddListener(SetPath);

            _browseButton.onClick.AddListener(Browse);
            
            AddResolutionRows();
            SetTheme(ApplicationSettings.Theme.UiStyle);
            
            // An empty rooted path means no custom folder is set, so the path is derived from the
            // destination folder and the relative path. Otherwise the rooted path is shown as it
            // is.
            var path = _screenshotMan.m_Config.m_RootedPath == ""
                ? ScreenshotNameParser.ParsePath(_screenshotMan.m_Config.m_DestinationFolder,
                    _screenshotMan.m_Config.m_RelativePath)
                : _screenshotMan.m_Config.m_RootedPath;
            // Backslashes become forward slashes, so a path like C:\Shots is shown as C:/Shots.
            path = path.Replace("\\", "/");
            _pathInput.InputFieldTmp.text = path;
        }

        public void SetTheme(IUiStyle style)
        {
            _nameInput.SetTheme(style);
            _pathInput.SetTheme(style);
            
            _resolutionsListScrollRect.StyleScrollRect(style, false);
            
            _watermarkText.StyleText(TextType.Regular);
            _coordinatesFrameText.StyleText(TextType.Regular);

            _browseButton.StyleSelectable(style, DropdownStyle.Regular);
            
            // Set style on prefabs
            foreach (var row in _resolutionsList.GetComponentsInChildren<ResolutionRowPrefab>())
            {
                row.SetTheme(style);
            }
            
            foreach (var indicator in _scrollRectIndicators)
            {
                indicator.color = style.UiMedium;
            }
        }

        private void SetName(string imageName)
        {
            _screenshotMan.m_Config.m_FileName = imageName;
            ApplicationSettings.UserPreferences.ScreenshotName = imageName;
        }

        private void SetPath(string path)
        {
            // Any path the user types or picks forces the custom destination folder, keeping the
            // manager config and the saved preference in step.
            _screenshotMan.m_Config.m_DestinationFolder = ScreenshotNameParser.DestinationFolder.CUSTOM_FOLDER;
            _screenshotMan.m_Config.m_RootedPath = path;
            ApplicationSettings.UserPreferences.ScreenshotExportPath = path;
        }

        private void Browse()
        {
            string directory = "";

            PlatformSpecificCodeSwitcher.OpenFileWindow(_pathInput.InputFieldTmp.text, (cancelled, path) =>
            {
                directory = path;
                // An empty returned path falls back to the text already in the field, so the
                // stored path is rewritten with the value already shown.
                if (directory.Equals(""))
                {
                    directory = _pathInput.InputFieldTmp.text;
                }

                directory = directory.Replace("\\", "/");
                _pathInput.InputFieldTmp.text = directory;
                SetPath(directory);
            });
        }

        private void AddResolutionRows()
        {
            for (int i = 0; i < _screenshotMan.m_Config.m_Resolutions.Count; i++)
            {
                ScreenshotResolution resolution = _screenshotMan.m_Config.m_Resolutions[i];
                
                ResolutionRowPrefab resObject = Instantiate(_resolutionRowPrefab, _resolutionsList);
                // Each row receives the resolution, its index in m_Resolutions and the manager.
                resObject.Init(resolution, i, _screenshotMan);
            }
        }

        private void ToggleWatermarkOverlay(bool on)
        {
            // The watermark is taken to be the first overlay in the config. Its m_Active flag is
            // switched along with the saved preference.
            ScreenshotOverlay watermark = _screenshotMan.m_Config.m_Overlays.First();
            watermark.m_Active = on;
            ApplicationSettings.UserPreferences.ScreenshotIncludeWatermark = on;
        }
    }
}
