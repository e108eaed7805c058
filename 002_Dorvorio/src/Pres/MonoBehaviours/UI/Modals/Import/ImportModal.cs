/*
 * Shows a modal that starts on a page of four import buttons and swaps to one of four import
 * panels: shape, surface, document or production profile. Init links each button's OnClick to
 * SetImport, subscribes to the IsOpen events, shows the main page and applies the theme. SetImport
 * records the choice in the static _activeImportType. OnSetOpen, OnSetClosed, CloseOnClickOutside,
 * RestartCurrentImport and GetOptions all branch on that same field. Reopening the modal while a
 * panel's import state is PostImport or later returns it to the main page.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.DocumentImport;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.ShapeImport;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.SurfaceImport;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Import
{
    public class ImportModal : ModalBase
    {
        /// <summary>
        /// The modal's fixed size, 656 by 492, returned by ModalSize whatever page is shown.
        /// </summary>
        public static readonly Vector2 BaseSize = new Vector2(656, 492);

        [Header("Buttons")]
        [SerializeField]
        private RectTransform _buttonContainer;
        [SerializeField] 
        private TMP_Text _mapObjectsHeader;
        [SerializeField] 
        private ImportButtonUi _shapeImportButton;
        [SerializeField] 
        private ImportButtonUi _surfaceImportButton;
        [SerializeField] 
        private TMP_Text _metaDataHeader;
        [SerializeField] 
        private ImportButtonUi _documentImportButton;
        [SerializeField]
        private ImportButtonUi _productionProfileImportButton;
        

        [Header("Content")]
        [SerializeField]
        private ShapeImportUi _shapeImport;
        [SerializeField]
        private SurfaceImportUi _surfaceImport;
        [SerializeField]
        private DocumentImportUi _documentImport;
        [SerializeField]
        private ProductionProfileImportUi _productionProfileImport;

        /// <summary>
        /// Builds a new array on every read, with the button container first and then the four
        /// panels. SetContainerActive relies on this set: any of its members other than the one
        /// passed in is deactivated.
        /// </summary>
        private GameObject[] AllContent => new[]
            { _buttonContainer.gameObject, _shapeImport.gameObject, _surfaceImport.gameObject, _documentImport.gameObject, _productionProfileImport.gameObject };

        /// <summary>
        /// None stands for the main button page. Attachments selects the document import panel.
        /// </summary>
        public enum ImportType
        {
            None,
            Shape,
            Surface,
            Attachments,
            ProductionProfile,
        }

        /// <summary>
        /// Because this is static, the value is shared by every ImportModal instance and outlives
        /// closing the modal. OnSetOpen relies on this to find the panel that was active before
        /// closing.
        /// </summary>
        private static ImportType _activeImportType;

        public ShapeImportUi ShapeImport => _shapeImport;
        public SurfaceImportUi SurfaceImport => _surfaceImport;

        /// <summary>
        /// Cached so ModalHeader returns the same text that UpdateHeader last passed to SetHeader.
        /// </summary>
        private string _header = "Import";
        public override string ModalHeader => _header;
        public override Vector2 ModalSize => BaseSize;
        
        /// <summary>
        /// This list is reused and cleared on each GetOptions call. Options still returns a new
        /// array each time it is read.
        /// </summary>
        private readonly List<IMenuRow> _optionsCache = new List<IMenuRow>();
        public override IMenuRow[] Options => GetOptions();
        
        /// <summary>
        /// The four content panels are initialised before the buttons. Each OnClick is assigned
        /// after InitButton, which works because the click listener looks up OnClick lazily.
        /// </summary>
        public override void Init()
        {
            _shapeImport.Init();
            _surfaceImport.Init();
            _documentImport.Init();
            _productionProfileImport.Init();
            
            _shapeImportButton.InitButton();
            _surfaceImportButton.InitButton();
            _documentImportButton.InitButton();
            _productionProfileImportButton.InitButton();
            _shapeImportButton.OnClick = () => SetImport(ImportType.Shape);
            _surfaceImportButton.OnClick = () => SetImport(ImportType.Surface);
            _documentImportButton.OnClick = () => SetImport(ImportType.Attachments);
            _productionProfileImportButton.OnClick = () => SetImport(ImportType.ProductionProfile);

            // These handlers run on every later open or close, not only the first one.
            IsOpen.OnTrue += OnSetOpen;
            IsOpen.OnFalse += OnSetClosed;
            
            // Set default start page
            SetMainPage();
            // The main page is shown before theming, so the modal starts on the button page.
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }


        public override void SetTheme(IUiStyle style)
        {
            // Each button in the array gets the same style. The section headers and the four
            // panels are themed below.
            foreach (var button in new []{ _shapeImportButton, _surfaceImportButton, _documentImportButton, _productionProfileImportButton, _documentImportButton})
                button.SetTheme(style);
            
            _mapObjectsHeader.StyleText(TextType.Regular);
            _mapObjectsHeader.color = style.UiBlue;
            
            _metaDataHeader.StyleText(TextType.Regular);
            _metaDataHeader.color = style.UiBlue;
            
            _shapeImport.SetTheme(style);
            _surfaceImport.SetTheme(style);
            _documentImport.SetTheme(style);
            _productionProfileImport.SetTheme(style);
        }
        
        /// <summary>
        /// The state test uses the enum's order. Any state from PostImport onward, including
        /// PostImport itself, sends the user back to the main page. For an earlier state, such as
        /// one still in progress, the open panel stays. Tab buttons are re-fixed in every panel
        /// case before that check.
        /// </summary>
        private void OnSetOpen()
        {
            switch (_activeImportType)
            {
                case ImportType.None:
                    DocumentationUrl = null;
                    break;
                case ImportType.Shape:
                    _shapeImport.FixInvisibleTabButtons();
                    if (_shapeImport.ImportState.Value >= ImportState.PostImport)
                        SetMainPage();
                    break;
                case ImportType.Surface:
                    _surfaceImport.FixInvisibleTabButtons();
                    if (_surfaceImport.ImportState.Value >= ImportState.PostImport)
                        SetMainPage();
                    break;
                case ImportType.Attachments:
                    _documentImport.FixInvisibleTabButtons();
                    if (_documentImport.ImportState.Value >= ImportState.PostImport)
                        SetMainPage();
                    break;
                case ImportType.ProductionProfile:
                    _productionProfileImport.FixInvisibleTabButtons();
                    if (_productionProfileImport.ImportState.Value >= ImportState.PostImport)
                        SetMainPage();
                    break;
                default:
                    // An ImportType value that is not listed throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Closing clears ImportWithPredefinedAsset only when the production profile panel is
        /// active. Closing on any other page leaves the flag alone.
        /// </summary>
        private void OnSetClosed()
        {
            if (_activeImportType == ImportType.ProductionProfile)
            {
                _productionProfileImport.ImportWithPredefinedAsset = false;
            }
        }

        /// <summary>
        /// Static entry point used by the "Home" option. It opens the modal through UiManager's
        /// modal container and runs SetMainPage on the instance in a callback.
        /// </summary>
        public static void SetStartPage()
        {
            UiManager.Instance.Canvases.MainCanvas.ModalsContainer.Open<ImportModal>(m => (m as ImportModal)!.SetMainPage());
        }

        /// <summary>
        /// Resets the header, active type, visible container and documentation URL together, so
        /// none of them keeps a value from the previous panel.
        /// </summary>
        private void SetMainPage()
        {
            UpdateHeader("Import");
            _activeImportType = ImportType.None;
            SetContainerActive(_buttonContainer.gameObject);
            DocumentationUrl = null;
        }

        /// <summary>
        /// Repeating the current non-None type with no mapObject returns early. For example,
        /// pressing Shape while on Shape does nothing. None always runs SetMainPage, and any
        /// non-null mapObject forces a rerun. When initImport is false, the panel is shown without
        /// calling OpenAndInitFileImport. The mapObject is passed on only to the production profile
        /// import.
        /// </summary>
        public void SetImport(ImportType type, bool initImport = true, MapObject mapObject = null)
        {
            // Prevent no-op update
            if (type != ImportType.None &&
                type == _activeImportType &&
                mapObject == null) return;
            
            // The type is stored before the switch. For None, SetMainPage stores None again.
            _activeImportType = type;
            
            switch (type)
            {
                case ImportType.None:
                    SetMainPage();
                    break;
                
                case ImportType.Shape:
                    UpdateHeader("Import shape");
                    if (initImport)
                        _shapeImport.OpenAndInitFileImport();
                    SetContainerActive(_shapeImport.gameObject);
                    // DocumentationUrl is copied from the panel shown, so help links follow the
                    // active import.
                    DocumentationUrl = _shapeImport.DocumentationUrl;
                    break;
                
                case ImportType.Surface:
                    UpdateHeader("Import surface");
                    if (initImport)
                        _surfaceImport.OpenAndInitFileImport();
                    SetContainerActive(_surfaceImport.gameObject);
                    DocumentationUrl = _surfaceImport.DocumentationUrl;
                    break;
                
                case ImportType.Attachments:
                    UpdateHeader("Import documents");
                    if (initImport)
                        _documentImport.OpenAndInitFileImport();
                    SetContainerActive(_documentImport.gameObject);
                    DocumentationUrl = _documentImport.DocumentationUrl;
                    break;
                
                case ImportType.ProductionProfile:
                    UpdateHeader("Import production profile");
                    if (initImport)
                        _productionProfileImport.OpenAndInitFileImport(mapObject);
                    SetContainerActive(_productionProfileImport.gameObject);
                    DocumentationUrl = _productionProfileImport.DocumentationUrl;
                    break;
                
                // An ImportType value that is not listed throws.
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Keeps _header and the displayed header in step.
        /// </summary>
        private void UpdateHeader(string header)
        {
            _header = header;
            SetHeader(header);
        }

        /// <summary>
        /// Resets only the active panel's import. GetOptions offers this action only when a panel
        /// is active.
        /// </summary>
        private void RestartCurrentImport()
        {
            switch (_activeImportType)
            {
                case ImportType.Shape:
                    _shapeImport.Reset();
                    break;
                case ImportType.Surface:
                    _surfaceImport.Reset();
                    break;
                case ImportType.Attachments:
                    _documentImport.Reset();
                    break;
                case ImportType.ProductionProfile:
                    _productionProfileImport.Reset();
                    break;
                case ImportType.None: 
                    break; // Other pages have no ongoing processes
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void SetContainerActive(GameObject import)
        {
            foreach (var child in AllContent)
                child.SetActive(child == import);
        }

        /// <summary>
        /// Shape, surface and document panels refuse to close on an outside click while they have
        /// open popups. The production profile panel always allows it and clears
        /// ImportWithPredefinedAsset as a side effect. The main page always allows it.
        /// </summary>
        public override bool CloseOnClickOutside()
        {
            switch (_activeImportType)
            {
                case ImportType.Shape:
                    return !_shapeImport.HasOpenPopups;
                case ImportType.Surface:
                    return !_surfaceImport.HasOpenPopups;
                case ImportType.Attachments:
                    return !_documentImport.HasOpenPopups;
                case ImportType.ProductionProfile:
                    _productionProfileImport.ImportWithPredefinedAsset = false;
                    return true;
                case ImportType.None: 
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        /// <summary>
        /// Always returns the five fixed rows. The separator and "Reset import progress" are
        /// appended when a panel is active, which makes seven rows in that case.
        /// </summary>
        private IMenuRow[] GetOptions()
        {
            _optionsCache.Clear();
            
            // Main menu buttons
            _optionsCache.Add(new LabeledAction("Home", SetStartPage)); 
            _optionsCache.Add(new LabeledAction("Import shape", () => SetImport(ImportType.Shape)));
            _optionsCache.Add(new LabeledAction("Import surface", () => SetImport(ImportType.Surface)));
            _optionsCache.Add(new LabeledAction("Import document", () => SetImport(ImportType.Attachments)));
            _optionsCache.Add(new LabeledAction("Import production profile", () => SetImport(ImportType.ProductionProfile)));

            if (_activeImportType != ImportType.None)
            {
                _optionsCache.Add(new MenuRowSpacing(SpacingType.SeparatorLine));
                _optionsCache.Add(new LabeledAction("Reset import progress", RestartCurrentImport));
            }

            return _optionsCache.ToArray();
        }

    }
}
