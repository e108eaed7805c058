/*
 * Holds Inspector-assigned references to the buttons, tab contents, sidebar preview, progress
 * displays, sprites, prefabs and input controls of the import panels, grouped under headers by
 * tab. Apart from the computed MapContainer, it has no logic, so every behaviour comes from the
 * classes that read these fields.
 */
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layers;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.ShapeImport;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments;
using Dorvorio.Pres.Theme;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Import
{
    // An assortment of objects that are manipulted within one or several import tabs
    public class ImportModalContent : MonoBehaviour
    {
        /// <summary>
        /// Shared frame elements: home button, tab strip background, tabs container, and faders for
        /// the tab buttons and the tab content.
        /// </summary>
        public Button HomeButton;
        public Graphic TabButtonsBg;
        public RectTransform TabsContainer;
        public FadeableElement TabsButtonsFader;
        public FadeableElement TabsContentFader;
        
        /// <summary>
        /// The six tab buttons match the six content roots under "Tabs" in the same order: import,
        /// attribute map, assign to asset, profile, layer and summary.
        /// </summary>
        [Header("Tab buttons")]
        public Button ImportTabButton;
        public Button AttributeMapTabButton;
        public Button AssignToAssetTabButton;
        public Button ProfileTabButton;
        public Button LayerTabButton;
        public Button SummaryTabButton;
        
        [Header("Tabs")]
        [SerializeField]
        public RectTransform ImportContent;
        public RectTransform AttributeMapContent;
        public RectTransform AssignAssetContent;
        public RectTransform ProfileContent;
        public RectTransform LayerContent;
        public RectTransform SummaryContent;
        
        /// <summary>
        /// Sidebar references for previewing a feature and labelling its data source, sub-layer,
        /// data type count, profile set and filename, plus the create and next buttons.
        /// </summary>
        [Header("Sidebar preview")]
        [SerializeField]
        public RectTransform SidePanel;
        public Image PanelLine;
        public FeaturePreviewLayout FeaturePreviewLayout;
        public FeaturePreviewUi FeaturePreviewUi;
        public CanvasGroup PreviewCanvasGroup;
        public Image DataSourceIcon;
        public Image SubLayerIcon;
        public Image DataTypeCounterIcon;
        public Image SelectedAssetIcon;
        public TMP_Text DataSourceLabel;
        public TMP_Text SubLayerLabel;
        public TMP_Text DataTypeCounter;
        public TMP_Text ProfileSetLabel;
        public TMP_Text FilenameLabel;
        public RectTransform ProfileInfoHeader;
        public RectTransform CreateButtonSpaceOccupant;
        public RectTransform SubLayerBorder;
        public Button CreateButton;
        public Button NextButton;
        
        [Space]
        public TMP_Text AssetLabel;
        public MapObjectActionLayout MapObjectActionLayout;
        public Button GoToPositionButton;
        public Button GoToInfoPanelButton;
        public LayerInputButton LayerInputButtonPrefab;
        /// <summary>
        /// Two kinds of progress display: a looping bar, and a progress bar with its text. Success
        /// and failure counts have their own texts and failure icon.
        /// </summary>
        [Header("Upload status")]
        [SerializeField]
        public UIManagerProgressBarLoop LoopingLoadingBar;
        public ProgressBar ProgressLoadingBar;
        public TMP_Text ProgressText;
        public TMP_Text SuccessCountText;
        public TMP_Text FailedCountText;
        public Image FailedIcon;
        
        /// <summary>
        /// Two pairs of alternative sprites, valid/invalid and locked/unlocked, for images that
        /// switch between two states.
        /// </summary>
        [Header("Sprites")]
        [SerializeField]
        public Sprite ValidSprite;
        [SerializeField]
        public Sprite InvalidSprite;
        public Sprite LockedSprite;
        public Sprite UnlockedSprite;
        
        /// <summary>
        /// Arrays of text, icons, data type icons and light borders, gathered by kind rather than
        /// by tab.
        /// </summary>
        [Header("Stylables")]
        public TMP_Text[] TextTmp;
        public Image[] Icons;
        public Image[] DataTypeIcons;
        public Image[] LightBorders;
        
        /// <summary>
        /// Prefab assets, not scene objects, for attribute map rows and feature previews.
        /// </summary>
        [Header("Prefabs")]
        public AttributeMapItem AttributeMapItemPrefab;
        public FeaturePreviewUi FeaturePreviewUiPrefab;
        
        [Header("Import content")]
        [Space(5)]
        
        public CanvasGroup ImportContentInputGroup;
        public Button ImportFileButton;
        public Image FileValidIndicator;
        public TMP_Text FilePathText;
        public TMP_Text NumberOfEntriesText;
        public TMP_Text GeometryTypeText;
        public TMP_Text CoordinateSystemWktText;
        public TMP_Text IsUtmCoordinatesText;
        public RectTransform CoordinateIndicator;
        public RectTransform UtmInputContent;
        public LabeledElement DatumInput;
        public LabeledElement UtmZoneInput;
        public TextMeshProUGUI LatLongSummaryText;

        public Toggle ApplyConversionToggle;
        public TMP_Text ApplyConversionToggleText;
        public FadeableElement UtmInputFader;
        public RectTransform ProdProfileInputContent;

        /// <summary>
        /// Controls for picking a profile set: background, layout, drawer, search field, scroll
        /// view and its own loading bar.
        /// </summary>
        [Header("Set profile")]
        public Image AssignProfileSetBg;
        public AttachmentProductionLayout ProfileLayout;
        public NewProfileDrawer ProfileDrawer;
        public TMP_InputField ProfileItemInputFieldSearch;
        public ScrollRect ProfileSetScrollRect;
        public UIManagerProgressBarLoop ProfileSetLoadingBar;

        /// <summary>
        /// Controls for picking an asset from MapObjectList: search field, clear button, list
        /// background, search text and loading bar.
        /// </summary>
        [Header("Asset loader")]
        public MapObjectList MapObjectList;
        public TMP_InputField ItemInputFieldSearch;
        public Button ClearSearchButton;
        public Image ListBackground;
        public TMP_Text SearchText;
        public UIManagerProgressBarLoop AssetLoadingBar;

        /// <summary>
        /// Attribute mapping controls: data type selector, status and error texts, mapping lock
        /// toggle with text and icon, hint button and fader, depth unit dropdown and error message
        /// view.
        /// </summary>
        [Header("Map attributes content")]
        [SerializeField]
        public LabeledElement ImportDataType;
        public TMP_Text MappingStatusText;
        public TMP_Text MappingErrorText;
        public ScrollRect AttrScrollRect;
        /// <summary>
        /// Computed on every read from AttrScrollRect.content, so it follows whatever content
        /// object the scroll view currently uses.
        /// </summary>
        public RectTransform MapContainer => AttrScrollRect.content;
        public FadeableElement MapFader;
        public Toggle LockMappingToggle;
        public TMP_Text LockMappingText;
        public Image LockMappingIcon;

        public Button AttributesHintButton;
        public FadeableElement AttributesHint;
        public LabeledElement DepthUnitDropdown;

        public TMP_Text ErrorTextTmp;
        public ScrollRect ErrorMessageScrollView;

        /// <summary>
        /// Layer tab input layout and its loading bar.
        /// </summary>
        [Header("Layer content")]
        public LayersLayout LayerInput;
        public UIManagerProgressBarLoop LoadingBar;
    }
}
