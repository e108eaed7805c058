/*
 * Drives a tabbed import modal for geographic data, taking an import source from file validation
 * through data-type choice, attribute mapping, layer or asset selection and upload.
 * OpenAndInitFileImport creates an ImportFileSource whose validity event runs SyncFileValidityUi,
 * which fills the summary, sets up coordinate conversion and calls the subclass's
 * InitImportObject. ValidateTabs is the hub: it recomputes which tabs are reachable, moves
 * ImportState up to LayerValid and redraws the active tab through SetTab. SaveAndDrawContent
 * starts an ImportLoader, whose progress and completion move the state to Uploading and then
 * UploadSuccessful. Asset search runs through the web client, and a per-request Guid discards
 * stale answers. Subclasses supply the tab layout, data types, preview sizes and attribute-mapping
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DG.Tweening;
using EGIS.ShapeFileLib;
using GeoJSON.Net.Feature;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Import;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Utils.GeographicConversions;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using Dorvorio.IO.utils;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layers;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Surfaces;
using Dorvorio.Startup;
using Newtonsoft.Json;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Exception = System.Exception;
using MainCanvasUtility = Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Import
{
    /// <summary>
    /// Abstract base for import modals. Subclasses supply the Tabs dictionary, the tab index
    /// properties, AvailableDataTypes and the abstract hooks for building the import object,
    /// mapping attributes and sizing the side panel. BaseInit must run before the modal is used,
    /// because it wires every listener the other methods depend on.
    /// </summary>
    public abstract class BaseImportUi : MonoBehaviour
    {
        [SerializeField] protected ImportModalContent _importModalContent;
        /// <summary>
        /// Comparisons elsewhere use &lt;, &lt;= and &gt;= on this value, so the declared order of
        /// State is part of the logic.
        /// </summary>
        public readonly SWatchable<State> ImportState = new(State.Empty);
        protected DataType TargetDataType;
        /// <summary>
        /// Set only by LayerSelectedChanged and cleared by ClearAndReset. LayerValid and
        /// SaveAndDrawContent read it through SelectedLayer.
        /// </summary>
        private IEditableSublayer _selectedLayer;
        protected IImportSource ImportSource;
        protected ImportType ImportType;
        /// <summary>
        /// Gates ValidateFileImport for geometry file types. It becomes true when the file needs no
        /// conversion or when the Apply toggle is switched on. ClearUi resets it to false.
        /// </summary>
        private bool _coordinatesApplied;
        protected FeatureCollectionImportModel _importModel;
        protected abstract DataType[] AvailableDataTypes { get; }
        private Tween _sidePanelTween;
        /// <summary>
        /// Rebuilt on every ValidateTabs call and null before the first one. RefreshNextButton
        /// hides the Next button while it is null or empty.
        /// </summary>
        protected List<(int, bool)> _tabIndexValidationPairs;
        /// <summary>
        /// Changed only by SetTab. ValidateTabs passes it back to SetTab to redraw the same tab
        /// with updated interactivity.
        /// </summary>
        protected int ActiveTabIndex;
        /// <summary>
        /// ValidateTabs skips any tab index equal to -1, so a subclass can return -1 for a tab it
        /// does not have.
        /// </summary>
        protected abstract int FileTabIndex { get; }
        protected abstract int AttributesTabIndex { get; }
        protected abstract int ProfileTabIndex { get; }
        protected abstract int AssignAssetTabIndex { get; }
        protected abstract int LayerTabIndex { get; }
        protected abstract int UploadTabIndex { get; }

        /// <summary>
        /// Holds the current asset search results shown by MapObjectList. RefreshMapObjectList
        /// empties it and GenerateListFromCosmosItems replaces its contents.
        /// </summary>
        private readonly WatchableList<IMapObjectIdentifier> _cosmosItemWatchableList =
            new(null, null);

        /// <summary>
        /// Makes InitializeMapObjectList run its Init call only once per component instance.
        /// </summary>
        private bool _isMapObjectListInitiated = false;

        /// <summary>
        /// The last text actually sent to the server. SearchForAsset skips a request for the same
        /// text, and ClearSearchForAsset empties it so that text can be searched again.
        /// </summary>
        protected string LatestSearch = "";
        /// <summary>
        /// Replaced on each search. A response is used only if its id equals this value, so answers
        /// to older requests are dropped.
        /// </summary>
        protected Guid LatestSearchRequestId = Guid.Empty;
        /// <summary>
        /// When true, SetTab runs ApplyAttributesMapping on entering the layer tab. Nothing in this
        /// class sets or clears it.
        /// </summary>
        protected bool MapAttributesDirty;
        /// <summary>
        /// Built from the file's WKT in SyncFileValidityUi or from the datum and zone inputs in
        /// ToggleSetUtmCoordinatesApplied. ClearUi sets it to null.
        /// </summary>
        protected ConversionInfo ConversionInfo;
        /// <summary>
        /// The loader whose progress is shown. CheckFinishImport compares against it, so a loader
        /// that has been replaced no longer changes the state or the tab.
        /// </summary>
        protected ImportLoader RenderedImportLoader;
        protected CosmosItem AssetSelected;

        protected bool MapObjectListInitialized;
        protected abstract Dictionary<Button, RectTransform> Tabs { get; }
        /// <summary>
        /// Computed by RefreshNextButton as ActiveTabIndex + 1 and read by the Next button's click
        /// handler when it is clicked.
        /// </summary>
        protected int NextTabIndex;

        /// <summary>
        /// Roughly follows the import flow. Range checks such as state &gt;= Uploading and state
        /// &lt;= LayerValid rely on this order, so inserting or reordering members changes
        /// behaviour.
        /// </summary>
        public enum State
        {
            Empty,
            DataParsedWithErrors,
            ImportDataValid,
            DataTypeValid,
            AssetSelection,
            AssetValid,
            LayerValid,
            Uploading,
            UploadSuccessful
        }

        protected virtual float FeaturePreviewSmallSize => 60f;
        protected virtual float FeaturePreviewEditableSize => 200f;
        /// <summary>
        /// Example: with an ImportModal.BaseSize.x of 800, the full preview width is 800 - 40 - 80
        /// = 680.
        /// </summary>
        protected float FeaturePreviewFullSize => ImportModal.BaseSize.x - 40 - SidePanelUploadOffsetLeft;
        protected float SidePanelUploadOffsetLeft => 80f;
        private LayerInputButton _subLayerButton;
        private LayerInputButton _layerButton;

        /// <summary>
        /// Set by SetDepthUnit from the depth unit dropdown.
        /// </summary>
        protected Domain DepthDomainValue;

        #region Ui Elements and Logic

        /// <summary>
        /// True only when TargetDataType is one of the subclass's AvailableDataTypes, so
        /// DataType.NotSet passes only if a subclass lists it.
        /// </summary>
        protected bool DataTypeValid => AvailableDataTypes.Contains(TargetDataType);
        protected bool LayerValid => DataTypeValid && SelectedLayer != null;
        /// <summary>
        /// The layer tab opens as soon as the data type is valid, before a layer is picked.
        /// LayerValid additionally requires a selected layer.
        /// </summary>
        private bool LayerSelectionTabValid => DataTypeValid;
        protected IEditableSublayer SelectedLayer => _selectedLayer;
        protected bool FileImportValid => ValidateFileImport();
        /// <summary>
        /// Both arrays are rebuilt from the dictionary on each access. Button i and content i are
        /// paired by the dictionary's enumeration order.
        /// </summary>
        protected Button[] TabButtons => Tabs.Keys.ToArray();
        private RectTransform[] TabContent => Tabs.Values.ToArray();

        public virtual string DocumentationUrl =>
            "https://wiki.docs.example/pages/46596114/Windows+application";

        public bool HasOpenPopups => _importModalContent.LayerInput.HasOpenPopups;


        /// <summary>
        /// Each call adds another set of listeners, including one on the static
        /// FeatureImportModel.OnAnyIncludeChanged event, so it is meant to run once per instance.
        /// </summary>
        protected void BaseInit()
        {
            ChangeTextImportFileButton();

            _importModalContent.TabsButtonsFader.HiddenAlpha = 0.5f;
            _importModalContent.ApplyConversionToggle.onValueChanged.AddListener(ToggleSetUtmCoordinatesApplied);
            _importModalContent.DatumInput.Dropdown.SetOptions(DotSpatialGeographicConversions.SupportedDatum);
            _importModalContent.DatumInput.Dropdown.onValueChanged.AddListener(_ => { ToggleDatum(); });
            _importModalContent.UtmZoneInput.InputField.onValueChanged
                .AddListener(_ => { ValidateUtmInput(); });
            // Puts the placeholder at index 0 ahead of the Domain names. Dropdown value v
            // therefore stands for Domain entry v - 1, which SetDepthUnit relies on.
            var depthUnits = new[] { "--Units--" }.Union(Enum.GetNames(typeof(Domain)));
            _importModalContent.DepthUnitDropdown.Dropdown.SetOptions(depthUnits);
            _importModalContent.DepthUnitDropdown.Dropdown.onValueChanged
                .AddListener(_ => { SetDepthUnit(); });

            for (var i = 0; i < TabButtons.Length; i++)
            {
                var button = TabButtons[i];
                // Copies the loop variable so each click handler keeps its own tab index rather
                // than the final value of i.
                var tabIndex = i;
                button.onClick.AddListener(() => { SetTab(tabIndex); });
            }

            // Both navigation buttons close the import modal fetched from the main canvas. Neither
            // touches import state.
            _importModalContent.GoToPositionButton.onClick.AddListener(() =>
                AppManagers.UiManager.Instance.Canvases.MainCanvas.ModalsContainer.GetModal<ImportModal>().Close()
            );
            _importModalContent.GoToInfoPanelButton.onClick.AddListener(() =>
                AppManagers.UiManager.Instance.Canvases.MainCanvas.ModalsContainer.GetModal<ImportModal>().Close()
            );

            FixInvisibleTabButtons();
            // The lambda reads NextTabIndex when clicked, so it follows whatever RefreshNextButton
            // last computed.
            _importModalContent.NextButton.onClick.AddListener(() => SetTab(NextTabIndex));

            // Static event: an include change on any feature model refreshes this instance's
            // counter and create button.
            FeatureImportModel.OnAnyIncludeChanged += RefreshObjectCountVisuals;
        }

        /// <summary>
        /// Restyles every element of the modal content. It ends with SetCoordinatesIndicator and
        /// ValidateTabs, and ValidateTabs calls SetTab, so the active and standard colours of the
        /// tab buttons are reapplied after the generic styling.
        /// </summary>
        public virtual void SetTheme(IUiStyle style)
        {
            _importModalContent.HomeButton.SetSelectableColors(SelectableStyle.Standard);
            _importModalContent.TabButtonsBg.color = style.UiLight;
            TabButtons.ForEach(b => { b.StyleSubElements(style); });
            _importModalContent.DataTypeCounter.StyleText(TextType.Regular);
            _importModalContent.AssetLabel.StyleText(TextType.Regular);
            _importModalContent.DataSourceIcon.color = style.IconColor;
            _importModalContent.CreateButton.StyleSelectable(style);
            _importModalContent.NextButton.StyleSelectable(style);
            _importModalContent.LoopingLoadingBar.StyleProgressBarMainColor(style);
            _importModalContent.ProgressLoadingBar.StyleProgressBar(style);
            _importModalContent.ProgressText.StyleText(TextType.Regular);
            _importModalContent.TextTmp.StyleText(TextType.Menu);
            _importModalContent.LightBorders.ToList().StyleBorders(style);
            _importModalContent.Icons.StyleIcons(style);
            _importModalContent.DataTypeIcons.StyleIcons(style);
            _importModalContent.FeaturePreviewLayout.SetTheme(style);
            _importModalContent.PanelLine.color = style.UiDark;

            _importModalContent.ImportFileButton.StyleSelectable(style);
            _importModalContent.ImportFileButton.GetComponentInChildren<TextMeshProUGUI>(true)
                .StyleText(TextType.Menu);
            _importModalContent.FileValidIndicator.color = style.UiGreen;
            _importModalContent.FilePathText.StyleText(TextType.Regular);
            _importModalContent.UtmZoneInput.SetTheme(style);
            _importModalContent.DatumInput.SetTheme(style);
            _importModalContent.DepthUnitDropdown.SetTheme(style);
            _importModalContent.LatLongSummaryText.StyleText(TextType.Regular);
            _importModalContent.GeometryTypeText.StyleText(TextType.Regular);
            _importModalContent.ApplyConversionToggle.StyleIconToggle(style, false);
            _importModalContent.ApplyConversionToggleText.StyleText(TextType.Regular);
            _importModalContent.ImportDataType.SetTheme(style);
            _importModalContent.AttrScrollRect.StyleScrollRect(style);
            _importModalContent.LockMappingToggle.StyleSelectable(style);
            _importModalContent.AttributesHintButton.SetSelectableColors(SelectableStyle.Icon);
            _importModalContent.AttributesHint.GetComponent<Image>().color = style.UiDark;
            _importModalContent.LayerInput.SetTheme(style);
            _importModalContent.MapObjectList.SetTheme(style);
            _importModalContent.ClearSearchButton.SetSelectableColors(SelectableStyle.Icon);
            _importModalContent.LoadingBar.StyleProgressBarMainColor(style);
            _importModalContent.ErrorTextTmp.StyleText(TextType.Regular);
            _importModalContent.ErrorMessageScrollView.StyleScrollRect(style);
            _importModalContent.ProfileSetScrollRect.StyleScrollRect(style);

            _importModalContent.FilenameLabel.StyleText(TextType.Regular);
            _importModalContent.MapObjectActionLayout.SetTheme(style);
            if (_subLayerButton != null)
                _subLayerButton.SetTheme(style);
            if (_layerButton != null)
                _layerButton.SetTheme(style);
            _importModalContent.SearchText.StyleText(TextType.Regular);

            SetCoordinatesIndicator(style);
            ValidateTabs();
        }

        /// <summary>
        /// Shown only for file sources that have reported validity. Child 0 receives the check
        /// colours when the file needs no coordinate conversion, and child 1 receives them when it
        /// does.
        /// </summary>
        private void SetCoordinatesIndicator(IUiStyle style)
        {
            // The as-cast yields null for non-file sources, and ?. covers a null source, so
            // hasFile is false in both cases.
            var fileImportValidity = (ImportSource as ImportFileSource)?.FileValidity;
            var hasFile = fileImportValidity != null;
            _importModalContent.CoordinateIndicator.gameObject.SetActive(hasFile);
            if (hasFile == false)
                return;

            // Despite its name, this is true when the file does NOT need coordinate conversion.
            var needConversion = fileImportValidity.NeedCoordinateConversion == false;

            var localIndicator = _importModalContent.CoordinateIndicator.GetChild(0).GetComponent<RoundedRect>();
            var glaIndicator = _importModalContent.CoordinateIndicator.GetChild(1).GetComponent<RoundedRect>();
            var checkColor = style.UiActivePrimary;
            var xColor = style.Button;
            var checkTextColor = style.UiActiveFontColor;
            var xTextColor = style.UiMainFontColor;

            localIndicator.fillColor = needConversion ? checkColor : xColor;
            localIndicator.color = Color.white;
            // Each indicator's first child holds its label or icon graphic, which gets the text
            // colour matching its fill.
            localIndicator.transform.GetChild(0).GetComponent<Graphic>().color = needConversion ? checkTextColor : xTextColor;

            glaIndicator.fillColor = needConversion ? xColor : checkColor;
            glaIndicator.color = Color.white;
            glaIndicator.transform.GetChild(0).GetComponent<Graphic>().color = needConversion ? xTextColor : checkTextColor;
            _importModalContent.CoordinateIndicator.gameObject.SetActive(true);
        }

        /// <summary>
        /// Handles the Apply and Revert toggle. Applying locks the zone and datum inputs, marks
        /// coordinates applied, rebuilds ConversionInfo from the inputs and re-runs the subclass's
        /// InitImportObject so the import object uses the new projection.
        /// </summary>
        private void ToggleSetUtmCoordinatesApplied(bool isApplied)
        {
            _importModalContent.ApplyConversionToggleText.text = isApplied ? "Revert" : "Apply";
            _importModalContent.ApplyConversionToggle.interactable = true;
            _importModalContent.UtmZoneInput.InputField.interactable = !isApplied;
            _importModalContent.DatumInput.Dropdown.interactable = !isApplied;
            _importModalContent.ApplyConversionToggle.isOn = isApplied;
            _coordinatesApplied = isApplied;

            // Text that is not an integer leaves zone at 0, which then goes into the WKT string
            // below.
            int.TryParse(_importModalContent.UtmZoneInput.InputField.text, NumberStyles.Integer,
                CultureInfo.CurrentCulture, out var zone);
            var datum = DotSpatialGeographicConversions.SupportedDatum[_importModalContent.DatumInput.Dropdown.value];

            // Example: a selected datum D and zone text "32" produce the string "D 32" for
            // TryParseFromWktString.
            ConversionInfo = ConversionInfo.TryParseFromWktString($"{datum} {zone}");
            InitImportObject();
        }

        /// <summary>
        /// The zone field is hidden only when the selected datum entry is exactly "WGS84"; any
        /// other datum shows it.
        /// </summary>
        private void ToggleDatum()
        {
            if (DotSpatialGeographicConversions.SupportedDatum[_importModalContent.DatumInput.Dropdown.value] ==
                "WGS84")
            {
                _importModalContent.UtmZoneInput.gameObject.SetActive(false);
            }
            else
            {
                _importModalContent.UtmZoneInput.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Example: dropdown 3 gives Domain value 2. Dropdown 0, the placeholder, and dropdown 1
        /// both give Domain value 0.
        /// </summary>
        private void SetDepthUnit()
        {
            var val = _importModalContent.DepthUnitDropdown.Dropdown.value;
            if (val != 0)
            {
                val = val - 1; //0 is --Units--
            }

            DepthDomainValue = (Domain)val;
        }

        /// <summary>
        /// The Apply toggle is interactable only for a positive whole-number zone. Empty or
        /// non-numeric text parses to 0 and disables it.
        /// </summary>
        private void ValidateUtmInput()
        {
            int.TryParse(_importModalContent.UtmZoneInput.InputField.text, NumberStyles.Integer,
                CultureInfo.CurrentCulture, out var zone);
            _importModalContent.ApplyConversionToggle.interactable = zone > 0;
        }

        /// <summary>
        /// Expects ImportSource to be set, and ConversionInfo to be set when conversion is needed,
        /// because both are dereferenced. Files without conversion hide the inputs and count as
        /// already applied. Other files get their zone and datum prefilled and are applied at once
        /// only if the file carries projection info; otherwise the user must press Apply.
        /// </summary>
        private void InitCoordinateConversionInput()
        {
            if (ImportSource.FileValidity == null)
            {
                return;
            }

            var fileImportValidity = ImportSource.FileValidity;
            if (!fileImportValidity.NeedCoordinateConversion)
            {
                _importModalContent.UtmInputContent.gameObject.SetActive(false);
                _importModalContent.ApplyConversionToggle.gameObject.SetActive(false);
                _importModalContent.ApplyConversionToggle.interactable = false;
                _importModalContent.UtmInputFader.SetVisible(false);
                _coordinatesApplied = true;
            }
            else
            {
                _importModalContent.UtmInputContent.gameObject.SetActive(true);
                _importModalContent.ApplyConversionToggle.gameObject.SetActive(true);
                _importModalContent.ApplyConversionToggle.interactable = true;
                _importModalContent.UtmInputFader.SetVisible(true);
                _importModalContent.UtmZoneInput.InputField.text = ConversionInfo.Zone.ToString();
                _importModalContent.DatumInput.Dropdown.value =
                    DotSpatialGeographicConversions.SupportedDatum.GetIndex(ConversionInfo.Datum);

                if (fileImportValidity.HasProjectionInfo)
                {
                    ToggleSetUtmCoordinatesApplied(true);
                }
                else
                {
                    ToggleSetUtmCoordinatesApplied(false);
                }
            }
        }

        /// <summary>
        /// The order matters: highlight the button, show only the matching content, run the
        /// tab-specific side effects, then recompute the side panel, create button and Next button,
        /// which all read the new ActiveTabIndex.
        /// </summary>
        protected void SetTab(int tabIndex)
        {
            ActiveTabIndex = tabIndex;

            for (var i = 0; i < TabButtons.Length; i++)
            {
                var button = TabButtons[i];
                var status = i == tabIndex ? SelectableStyle.Active : SelectableStyle.Standard;
                button.SetSelectableColors(status);
            }

            for (var i = 0; i < TabContent.Length; i++)
            {
                TabContent[i].gameObject.SetActive(i == tabIndex);
            }

            // Mapping is applied only when entering the layer tab with unapplied changes. The flag
            // is not cleared here.
            if (tabIndex == LayerTabIndex && MapAttributesDirty)
            {
                ApplyAttributesMapping();
            }

            // Re-renders the asset list each time the asset tab is opened.
            if (tabIndex == AssignAssetTabIndex)
            {
                _importModalContent.MapObjectList.TryRefresh();
            }

            _importModalContent.LoopingLoadingBar.gameObject.SetActive(false);

            RefreshSidePanelSize();
            RefreshCreateButtonEnabled();
            RefreshNextButton();
        }

        /// <summary>
        /// Throws if tabIndex is outside the Tabs range. Disabled tabs are drawn at half alpha.
        /// </summary>
        protected void SetTabInteractive(int tabIndex, bool interactive = true)
        {
            var button = Tabs.Keys.ToArray()[tabIndex];
            button.interactable = interactive;
            // Inactive parts too: the pages are themed and validated while the modal is closed.
            var tmpText = button.GetComponentInChildren<TMP_Text>(true);
            tmpText.color = tmpText.color.Alpha(interactive ? 1 : 0.5f);
            var image = button.GetComponentInChildren<Image>(true);
            if (image)
            {
                // The image takes the text's colour, not its own, at the same alpha.
                image.color = tmpText.color.Alpha(interactive ? 1 : 0.5f);
            }
        }

        /// <summary>
        /// Rebuilds per-tab interactivity from the current validity checks, then adjusts
        /// ImportState, then redraws the active tab. Subclasses overriding this must keep the pair
        /// list, because RefreshNextButton reads it.
        /// </summary>
        protected virtual void ValidateTabs()
        {
            bool fileImportValid = ValidateFileImport();
            var layerSelectionTabValid = LayerSelectionTabValid;
            // The upload tab becomes reachable only once an upload has started: Uploading or
            // UploadSuccessful.
            var fileStep = (int)ImportState.Value >= (int)State.Uploading;
            _tabIndexValidationPairs = new List<(int tabIndex, bool isInteractable)>()
            {
                (FileTabIndex, true),
                (AttributesTabIndex, fileImportValid),
                (AssignAssetTabIndex, DataTypeValid),
                (LayerTabIndex, layerSelectionTabValid),
                (UploadTabIndex, fileStep),
            };

            foreach ((int tabIndex, bool isInteractable) pair in _tabIndexValidationPairs)
            {
                if (pair.tabIndex != -1)
                {
                    SetTabInteractive(pair.tabIndex, pair.isInteractable);
                }
            }

            // Uploading and UploadSuccessful are never changed here. Below them, each later check
            // overrides the earlier one, so the state becomes the furthest step satisfied, or
            // stays as it is if none holds. Example: a valid file and valid data type without a
            // layer give DataTypeValid, even if the state was AssetValid or LayerValid before.
            if (ImportState.Value <= State.LayerValid)
            {
                var nextState = ImportState.Value;
                if (fileImportValid)
                    nextState = State.ImportDataValid;
                if (DataTypeValid)
                    nextState = State.DataTypeValid;
                if (LayerValid)
                    nextState = State.LayerValid;

                ImportState.Value = nextState;
            }

            // Reapplies the current tab so buttons, side panel and Next and Create buttons reflect
            // the new validity.
            SetTab(ActiveTabIndex);
        }

        /// <summary>
        /// Returns false without a source. Geometry-bearing file types (shape, JSON, LAS, surface,
        /// unknown) also need the coordinates applied; attachments and production profiles need
        /// only valid data. An unlisted file type logs an error and returns false. An unlisted
        /// ImportType, including None, throws.
        /// </summary>
        protected bool ValidateFileImport()
        {
            if (ImportSource == null)
                return false;

            switch (ImportType)
            {
                case ImportType.File:

                    // Assumes a File import always uses an ImportFileSource; any other source type
                    // throws InvalidCastException here.
                    var file = (ImportFileSource)ImportSource;
                    switch (file.FileType)
                    {
                        case ImportFileType.ShapeFile:
                        case ImportFileType.Json:
                        case ImportFileType.Las:
                        case ImportFileType.Surface:
                        case ImportFileType.Unknown:
                            return ImportSource.DataValid && _coordinatesApplied;

                        case ImportFileType.Attachment:
                        case ImportFileType.ProductionProfile:
                            return ImportSource.DataValid;
                        default:
                            Debug.LogError("ImportFileType not handled");
                            break;
                    }

                    break;

                case ImportType.GenericFeature:
                    return ImportSource.DataValid;

                case ImportType.DeepLink:
                    return ImportSource.DataValid;

                default:
                    throw new ArgumentOutOfRangeException("ImportType", ImportType,
                        "ImportType not handled");
            }

            return false;
        }

        /// <summary>
        /// Discards any previous import and starts with an empty file source. Results arrive later
        /// through OnFileValidityUpdated, which SyncFileValidityUi handles.
        /// </summary>
        public virtual void OpenAndInitFileImport(MapObject selectedMapObject = null)
        {
            ClearAndReset();

            var source = new ImportFileSource();
            ImportSource = source;
            source.OnFileValidityUpdated += SyncFileValidityUi;
            _importModalContent.ImportTabButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Called when the file source reports validity. An invalid or missing result resets
        /// everything and shows an error. A valid one clears the inputs, keeps the source, sets up
        /// coordinate conversion, builds the import object, fills the summary texts, then
        /// revalidates tabs.
        /// </summary>
        private void SyncFileValidityUi(FileImportValidity validity)
        {
            if (validity == null || !validity.IsValid)
            {
                // The base ClearAndReset disposes and drops the source that raised this event, so
                // another file needs a new OpenAndInitFileImport.
                ClearAndReset();
                // A null message also passes this check; ShowErrorMessage then substitutes its own
                // default text for null or empty messages.
                if (validity != null && validity.Message != string.Empty)
                {
                    ShowErrorMessage(validity.Message);
                }
                else
                {
                    ShowErrorMessage(
                        "Failed to open the file. Please make sure the file is not open in another program.");
                }

                _importModalContent.FileValidIndicator.gameObject.SetActive(false);
            }
            else
            {
                // ClearUi rather than ClearAndReset, so ImportSource and its event subscription
                // survive while ConversionInfo and the applied flag are reset before reparsing.
                ClearUi();
                var importFileType = ((ImportFileSource)ImportSource).FileType;
                ConversionInfo = ConversionInfo.TryParseFromWktString(validity.CoordinateSystemWKT);
                InitCoordinateConversionInput();
                // Every listed file type calls InitImportObject. A file type outside the list
                // skips it.
                switch (importFileType)
                {
                    case ImportFileType.ShapeFile:
                    case ImportFileType.Json:
                    case ImportFileType.Las:
                    case ImportFileType.Unknown:
                        InitImportObject();
                        break;

                    case ImportFileType.Attachment:
                    case ImportFileType.ProductionProfile:
                        InitImportObject();
                        break;

                    case ImportFileType.Surface:
                        InitImportObject();
                        break;
                }

                _importModalContent.FilePathText.text = string.Join("\n", validity.FilePath);
                // Example: 1 shows "1 entry"; 0 or 5 show "0 entries" or "5 entries".
                _importModalContent.NumberOfEntriesText.text = validity.NumberOfEntries == 1
                    ? $"{validity.NumberOfEntries} entry"
                    : $"{validity.NumberOfEntries} entries";
                _importModalContent.GeometryTypeText.text = FormattedGeometryTypesText(validity);
                _importModalContent.CoordinateSystemWktText.text = $"Coordinate System: {validity.CoordinateSystemWKT}";
                _importModalContent.FileValidIndicator.gameObject.SetActive(validity.IsValid);
                SetCoordinatesIndicator(ApplicationSettings.Theme.UiStyle);

                // Uses the last '/'-separated segment of the first path, so "data/roads/roads.shp"
                // becomes "roads.shp". FilePath must hold at least one entry.
                _importModalContent.LayerInput.SetFileName(validity.FilePath[0].Split('/').Last());
            }

            ValidateTabs();
        }

        /// <summary>
        /// Example: geometry types Point and Polygon give "Geometry: Point, Polygon"; an empty list
        /// gives "Geometry: ".
        /// </summary>
        private string FormattedGeometryTypesText(FileImportValidity validity)
        {
            var result = "Geometry: ";
            for (int i = 0; i < validity.GeometryTypes.Count; i++)
            {
                ShapeType geometryType = validity.GeometryTypes[i];
                if (i == 0)
                {
                    result += geometryType.ToString();
                }
                else
                {
                    result += ", " + geometryType.ToString();
                }
            }

            return result;
        }

        protected abstract void ChangeTextImportFileButton();

        /// <summary>
        /// Full reset to an empty import. The source is disposed before the field is dropped, and
        /// the state becomes Empty. Layer buttons created by InitializeLayerInputButton are
        /// destroyed. ClearUi runs last, so the first-tab selection and tab validation it performs
        /// see the cleared fields.
        /// </summary>
        protected virtual void ClearAndReset()
        {
            Debug.Log("ClearAndReset");
            RefreshMapObjectList();
            ImportSource?.Dispose();
            _selectedLayer = null;
            ImportSource = null;
            _importModel = null;
            TargetDataType = DataType.NotSet;
            ImportState.Value = State.Empty;
            AssetSelected = null;
            LatestSearch = "";

            if (_subLayerButton != null)
            {
                Destroy(_subLayerButton.gameObject);
            }

            if (_layerButton != null)
            {
                Destroy(_layerButton.gameObject);
            }

            ClearUi();
        }

        /// <summary>
        /// Resets every input, text and indicator for a new file without touching ImportSource. It
        /// finishes by selecting the first tab, revalidating, resizing the side panel, clearing the
        /// attribute map and preview, and unhooking any progress loader.
        /// </summary>
        protected void ClearUi()
        {
            ConversionInfo = null;
            _coordinatesApplied = false;
            foreach (TMP_Text tmp in new[]
                     {
                         _importModalContent.FilePathText, _importModalContent.NumberOfEntriesText,
                         _importModalContent.GeometryTypeText, _importModalContent.CoordinateSystemWktText,
                         _importModalContent.MappingStatusText,
                     })
                tmp.text = string.Empty;

            _importModalContent.UtmZoneInput.InputField.text = string.Empty;
            _importModalContent.UtmZoneInput.gameObject.SetActive(true);
            // The listener is removed while isOn is reset, so the reset does not run
            // ToggleSetUtmCoordinatesApplied, which would rebuild ConversionInfo and the import
            // object. It is then added back. RemoveAllListeners affects only listeners added from
            // code.
            _importModalContent.ApplyConversionToggle.onValueChanged.RemoveAllListeners();
            _importModalContent.ApplyConversionToggle.isOn = false;
            _importModalContent.ApplyConversionToggle.onValueChanged.AddListener(ToggleSetUtmCoordinatesApplied);
            _importModalContent.DatumInput.Dropdown.value = 0;
            _importModalContent.DepthUnitDropdown.Dropdown.value = 0;
            _importModalContent.ApplyConversionToggleText.text = "Apply";
            _importModalContent.ApplyConversionToggle.interactable = true;
            _importModalContent.ApplyConversionToggle.gameObject.SetActive(false);
            _importModalContent.UtmInputFader.Show();
            _importModalContent.CoordinateIndicator.gameObject.SetActive(false);
            _importModalContent.FileValidIndicator.gameObject.SetActive(false);
            _importModalContent.UtmInputContent.gameObject.SetActive(false);
            _importModalContent.AttributesHint.HideImmediate();
            _importModalContent.MappingErrorText.gameObject.SetActive(false);
            _importModalContent.ErrorTextTmp.text = string.Empty;
            _importModalContent.ItemInputFieldSearch.text = string.Empty;
            _importModalContent.ProfileItemInputFieldSearch.text = string.Empty;
            _importModalContent.ProdProfileInputContent.gameObject.SetActive(false);
            _importModalContent.AssetLoadingBar.gameObject.SetActive(false);
            _importModalContent.ItemInputFieldSearch.text = String.Empty;
            _importModalContent.ProfileItemInputFieldSearch.text = String.Empty;
            _importModalContent.MapObjectActionLayout.gameObject.SetActive(false);

            SetFirstTab();
            _importModalContent.ImportDataType.DropdownTmp.value = 0;
            ValidateTabs();
            RefreshSidePanelSize();
            ClearAttributeMap();
            ClearPreviewItems();
            // Unhooks progress updates from the previous loader and clears RenderedImportLoader.
            SubscribeLoader(null);
        }

        protected abstract void InitImportObject();
        public abstract void Reset();
        protected abstract void ApplyAttributesMapping();
        protected abstract PreviewState GetState();
        protected abstract float GetSize(PreviewState state);

        private void ClearPreviewItems()
        {
            _importModalContent.FeaturePreviewLayout.ClearLayout();
        }

        /// <summary>
        /// File imports, and the None type, open on tab 0. Generic feature and deep link imports
        /// open on tab 1, skipping the file tab. Any other type throws.
        /// </summary>
        private void SetFirstTab()
        {
            int GetIndex()
            {
                switch (ImportType)
                {
                    case ImportType.None:
                    case ImportType.File:
                        return 0;
                    case ImportType.GenericFeature:
                        return 1;
                    case ImportType.DeepLink:
                        return 1;
                    default:
                        throw new ArgumentOutOfRangeException($"ImportType: {ImportType} is missing");
                }
            }

            SetTab(GetIndex());
        }

        protected virtual void ImportFile()
        {
            OpenAndInitFileImport();
        }

        protected abstract void DrawAttributeMap(FeatureCollectionImportModel importObject, List<Feature> features,
            string[] importedKeys, string[] availableKeys);

        protected abstract void ClearAttributeMap();

        /// <summary>
        /// Example: a loader with 10 feature loaders, 7 finished successfully and 1 failed, shows
        /// "7 uploaded successfully" and "1 failed" with the failure icon. With no failures the
        /// failure icon and text are hidden.
        /// </summary>
        private void RefreshProgressUi(LoadingProgress progress)
        {
            _importModalContent.ProgressText.text = progress.HasValidValues
                ? $"{progress.CurrentCount}/{progress.TotalCount}"
                : string.Empty;

            if (RenderedImportLoader == null)
            {
                return;
            }

            var successCount = RenderedImportLoader.FeatureImportLoaders.Count(f => f.FinishedSuccessfully);
            _importModalContent.SuccessCountText.text = $"{successCount} uploaded successfully";

            var failedCount = RenderedImportLoader.FeatureImportLoaders.Count(f => f.Failed);
            var hasFailed = failedCount > 0;
            _importModalContent.FailedIcon.gameObject.SetActive(hasFailed);
            _importModalContent.FailedCountText.gameObject.SetActive(hasFailed);
            _importModalContent.FailedCountText.text = $"{failedCount} failed";
        }

        /// <summary>
        /// Moves the progress subscription from the previous loader to the new one and immediately
        /// draws the new loader's current progress. Passing null just detaches.
        /// </summary>
        private void SubscribeLoader(ImportLoader loader)
        {
            _importModalContent.ProgressLoadingBar.speed = 0;
            if (RenderedImportLoader != null)
            {
                RenderedImportLoader.LoadingProgress.OnChanged -= RefreshProgressUi;
            }

            RenderedImportLoader = loader;
            if (loader != null)
            {
                loader.LoadingProgress.OnChanged += RefreshProgressUi;
                RefreshProgressUi(loader.LoadingProgress.Value);
            }
        }

        /// <summary>
        /// Updates visuals from the current ImportState, then runs the step that state triggers:
        /// Empty resets everything, and ImportDataValid (for well and surface imports) or
        /// AssetValid re-runs the data type setup.
        /// </summary>
        protected void SyncState()
        {
            var state = ImportState.Value;
            var isUploading = state == State.Uploading;

            var fileValid = FileImportValid;

            RefreshSidePanelSize();

            if (fileValid && DataTypeValid)
            {
                var sprite = TargetDataType.Sprite();
                foreach (var dataTypeIcon in _importModalContent.DataTypeIcons)
                {
                    dataTypeIcon.sprite = sprite;
                }

                RefreshObjectCountVisuals();
            }

            // True for DataTypeValid, AssetSelection, AssetValid, LayerValid and Uploading. Before
            // and after that range the preview ignores input.
            var uploadComplete = state >= State.DataTypeValid && state <= State.Uploading;
            _importModalContent.PreviewCanvasGroup.blocksRaycasts = uploadComplete;
            _importModalContent.PreviewCanvasGroup.interactable = uploadComplete;

            SetIsUploading(isUploading);

            // After a successful upload the attribute map and input group are locked and shown at
            // half alpha.
            var weAreReady = state == State.UploadSuccessful;
            foreach (var group in new[]
                     {
                         _importModalContent.AttributeMapContent.GetComponent<CanvasGroup>(),
                         _importModalContent.ImportContentInputGroup,
                     })
            {
                group.interactable = !weAreReady;
                group.alpha = weAreReady ? 0.5f : 1f;
            }

            // The entry counter is shown only with a valid data type and before any upload starts.
            _importModalContent.DataTypeCounter.transform.parent
                .gameObject.SetActive(DataTypeValid && state < State.Uploading);

            RefreshCreateButtonEnabled();

            _importModalContent.CreateButtonSpaceOccupant.gameObject.SetActive(state >= State.LayerValid);
            _importModalContent.TabButtonsBg.gameObject.SetActive(state < State.Uploading);

            // The looping bar and progress text appear from Uploading on. SetTab hides the looping
            // bar again, so calling order decides what is visible.
            var ready = state >= State.Uploading;
            _importModalContent.LoopingLoadingBar.gameObject.SetActive(ready);
            _importModalContent.ProgressText.gameObject.SetActive(ready);
            _importModalContent.SuccessCountText.transform.parent.gameObject.SetActive(state == State.UploadSuccessful);

            switch (state)
            {
                case State.Empty:
                    ClearAndReset();
                    break;

                // This guarded case must stay above the plain ImportDataValid case. The reverse
                // order would make it unreachable and fail to compile. Well and surface imports skip
                // the data type dropdown, so the type is set as soon as the file is valid.
                case State.ImportDataValid when AvailableDataTypes.Contains(DataType.Wellbore) || AvailableDataTypes.Contains(DataType.Surface):
                    OnInputDataTypeChanged();
                    break;

                case State.AssetValid:
                    OnInputDataTypeChanged();
                    break;

                //Handled elsewhere
                case State.ImportDataValid:
                case State.DataTypeValid:
                case State.AssetSelection:
                case State.LayerValid:
                case State.Uploading:
                case State.UploadSuccessful:
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        /// <summary>
        /// Determines TargetDataType, pushes it to the import model, reinitialises the layer picker
        /// for that type and redraws the attribute map. Does nothing without an import model, and
        /// stops after choosing the type if that type is not available.
        /// </summary>
        protected void OnInputDataTypeChanged()
        {
            if (_importModel == null)
                return;

            // Well and surface subclasses force their type regardless of the dropdown; others read
            // the dropdown.
            if (AvailableDataTypes.Contains(DataType.Wellbore))
            {
                TargetDataType = DataType.Wellbore;
            }
            else if (AvailableDataTypes.Contains(DataType.Surface))
            {
                TargetDataType = DataType.Surface;
            }
            else
            {
                // -1 is to remove the "not found" option
                TargetDataType = _importModalContent.ImportDataType.DropdownTmp.value > 0
                    ? AvailableDataTypes[_importModalContent.ImportDataType.DropdownTmp.value - 1]
                    : DataType.NotSet;
            }

            // Example: dropdown 0 gives NotSet, so the model, layer picker and attribute map are
            // left untouched.
            if (!DataTypeValid)
                return;

            switch (ImportType)
            {
                case ImportType.File:
                    // Shape, LAS and JSON files use SetDataType's single-argument form; other file
                    // types pass false as the second argument.
                    var importFileType = ((ImportFileSource)ImportSource).FileType;
                    switch (importFileType)
                    {
                        case ImportFileType.ShapeFile:
                        case ImportFileType.Las:
                        case ImportFileType.Json:
                            _importModel.SetDataType(TargetDataType);
                            break;
                        case ImportFileType.Unknown:
                        case ImportFileType.Attachment:
                        case ImportFileType.Surface:
                        case ImportFileType.ProductionProfile:
                            _importModel.SetDataType(TargetDataType, false);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(importFileType), importFileType,
                                "ImportFileType not handled");
                    }

                    break;

                case ImportType.None:
                case ImportType.GenericFeature:
                case ImportType.DeepLink:
                default:
                    _importModel.SetDataType(TargetDataType);
                    break;
            }

            // This is to trigger the layer selection again to update the list of layers
            _importModalContent.LayerInput.ClearSelection();
            if (!DataTypeValid)
                return;

            _importModalContent.LayerInput.SetSelectionType(Components.ListSelectionInput.SelectionType.Single);
            // Restricts the picker to the chosen type and to data sources filtered with
            // FilterOnlyWrite.
            _importModalContent.LayerInput.Init(new LayersLayout.Settings()
            {
                ShowFavourite = false,
                ShowOptions = false,
                ShowCreateDrawers = true,
                ShowLoading = true,
                AvailableDataTypes = AvailableDataTypes,
                RestrictDataTypeSelection = true,
                RestrictedDataType = TargetDataType,
                DataSourceFilter = LayersLayout.Settings.FilterOnlyWrite
            });

            if (AvailableDataTypes.Contains(DataType.Wellbore))
            {
                // Wellbore imports draw the map with an empty feature list and do not apply the
                // mapping here. Other types draw from the imported features and apply the mapping
                // immediately.
                DrawAttributeMap(_importModel, new List<Feature>(), _importModel.ImportKeys,
                    _importModel.DataTypeKeys);
            }
            else
            {
                ClearAttributeMap();
                DrawAttributeMap(_importModel, _importModel.ImportedCollection.Features, _importModel.ImportKeys,
                    _importModel.DataTypeKeys);
                ApplyAttributesMapping();
            }

            ValidateTabs();
        }

        /// <summary>
        /// Example: in DataTypeValid with 8 of 10 entries included, the counter reads "8/10 "
        /// followed by the capitalised type name and ":"; with all 10 included it reads "10 ...".
        /// DataParsedWithErrors is not listed and reaches the throwing default branch.
        /// </summary>
        protected void RefreshObjectCountVisuals()
        {
            if (_importModel != null)
            {
                var countText = string.Empty;
                switch (ImportState.Value)
                {
                    case State.Empty:
                    case State.ImportDataValid:
                    case State.DataTypeValid:
                    case State.LayerValid:
                        countText = _importModel.IncludedEntryCount.ToString();
                        if (_importModel.IncludedEntryCount != _importModel.EntryCount)
                        {
                            countText += $"/{_importModel.EntryCount}";
                        }

                        break;
                    case State.AssetSelection:
                    case State.AssetValid:
                        countText = $"Asset selected with {_importModel.EntryCount} entries";
                        break;

                    case State.Uploading:
                        countText = $"Uploading {_importModel.IncludedEntryCount}";
                        break;

                    case State.UploadSuccessful:
                        countText = $"Successfully uploaded {_importModel.IncludedEntryCount}";
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                _importModalContent.DataTypeCounter.text =
                    countText + " " +
                    TargetDataType.Name(false, _importModel.EntryCount).Capitalize() + ":";

                RefreshCreateButtonEnabled();
            }
        }

        /// <summary>
        /// Asks the subclass for the preview state and target width, pushes that state to every
        /// remapped feature, then animates the panel. Any running width tween is killed first, so
        /// only the latest target is animated.
        /// </summary>
        protected void RefreshSidePanelSize(bool tween = true)
        {
            var state = GetState();
            var targetSize = GetSize(state);
            var remapped = _importModel?.RemappedFeatures?.HasContent() ?? false;
            if (remapped)
            {
                foreach (var featureImportModel in _importModel.RemappedFeatures)
                {
                    featureImportModel.PreviewState.Value = state;
                }
            }

            // Without a selected asset, and before the upload finishes, asset summary elements are
            // hidden and layer labels follow LayerValid.
            if (AssetSelected == null && ImportState.Value <= State.Uploading)
            {
                EnableAssetSummaryUi(false);
                RefreshSelectedLayerUi();
            }

            var sidePanelVisible = targetSize > 0;
            if (sidePanelVisible)
            {
                _importModalContent.SidePanel.gameObject.SetActive(true);
                _importModalContent.LoadingBar.gameObject.SetActive(false);
            }

            // While uploading, the panel is shifted left by SidePanelUploadOffsetLeft (80);
            // otherwise it sits at 0.
            _importModalContent.SidePanel.anchoredPosition = Vector2.left *
                                                             (state == PreviewState.Uploading
                                                                 ? SidePanelUploadOffsetLeft
                                                                 : 0);

            _sidePanelTween?.Kill();
            _sidePanelTween = DOTween.To(() => _importModalContent.SidePanel.Width(),
                    x =>
                    {
                        // The tab area's right edge follows the panel width plus 4. Example: a
                        // width of 200 puts offsetMax at -204.
                        _importModalContent.TabsContainer.offsetMax = Vector2.left * (x + 4);
                        _importModalContent.SidePanel.sizeDelta = Vector2.right * x;
                    },
                    targetSize, tween ? 0.2f : 0)
                .OnComplete(() =>
                        {
                            // The panel is deactivated only after a shrink to zero has completed,
                            // so it stays visible during the animation.
                            if (!sidePanelVisible)
                            {
                                _importModalContent.SidePanel.gameObject.SetActive(false);
                            }
                        }
                );
        }

        /// <summary>
        /// Shows Next only when a tab exists at ActiveTabIndex + 1 and ValidateTabs marked it
        /// interactable.
        /// </summary>
        protected virtual void RefreshNextButton()
        {
            if (_tabIndexValidationPairs == null || _tabIndexValidationPairs.Count == 0)
            {
                _importModalContent.NextButton.gameObject.SetActive(false);
                return;
            }

            NextTabIndex = ActiveTabIndex + 1;

            if (NextTabIndex == TabButtons.Length - 2)
            {
                _importModalContent.NextButton.gameObject.SetActive(false);
            }

            // When no pair matches, FirstOrDefault on the tuple list gives (0, false), which
            // leaves the button hidden.
            var (tabIndex, isInteractable) =
                _tabIndexValidationPairs.FirstOrDefault(pair => pair.Item1 == NextTabIndex);
            if (tabIndex == NextTabIndex && isInteractable)
            {
                _importModalContent.NextButton.gameObject.SetActive(true);
            }
            else
            {
                _importModalContent.NextButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Does nothing from Uploading on. Before that, the data source and sublayer labels are
        /// shown only when a layer is validly selected.
        /// </summary>
        private void RefreshSelectedLayerUi()
        {
            if (ImportState.Value >= State.Uploading)
                return;
            _importModalContent.DataSourceLabel.rectTransform.parent.gameObject.SetActive(LayerValid);
            _importModalContent.SubLayerLabel.rectTransform.parent.gameObject.SetActive(LayerValid);
        }

        /// <summary>
        /// Unity calls this on each enable, so the tab buttons are refreshed whenever the modal
        /// object reappears.
        /// </summary>
        private void OnEnable()
        {
            FixInvisibleTabButtons();
        }

        /// <summary>
        /// Deactivates the tab button fader, then through InputHandler.CallNextFrame reactivates
        /// it, shows it instantly and forces an immediate layout rebuild of its RectTransform.
        /// </summary>
        public void FixInvisibleTabButtons()
        {
            _importModalContent.TabsButtonsFader.gameObject.SetActive(false);
            InputHandler.Instance.CallNextFrame(() =>
            {
                _importModalContent.TabsButtonsFader.gameObject.SetActive(true);
                _importModalContent.TabsButtonsFader.ShowImmediate();
                LayoutRebuilder.ForceRebuildLayoutImmediate(_importModalContent.TabsButtonsFader.RectTr());
            }, 1);
        }

        /// <summary>
        /// During upload the create button is hidden and both tab faders fade out; they return when
        /// the argument is false.
        /// </summary>
        private void SetIsUploading(bool isUploading)
        {
            _importModalContent.CreateButton.gameObject.SetActive(!isUploading);
            _importModalContent.TabsButtonsFader.SetVisible(!isUploading);
            _importModalContent.TabsContentFader.SetVisible(!isUploading);
        }

        /// <summary>
        /// Case-insensitive, culture-invariant match: "Depth" matches "DEPTH".
        /// </summary>
        protected bool KeyExists(string keyToMap, string[] availableKeys)
        {
            return availableKeys.Contains(keyToMap, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Ignored while the active tab is before the layer tab. A null item clears the selected
        /// layer but leaves the label texts; RefreshSelectedLayerUi then hides them because
        /// LayerValid is false.
        /// </summary>
        protected void LayerSelectedChanged(SubLayerItem layer)
        {
            if (ActiveTabIndex < LayerTabIndex)
                return;

            _selectedLayer = layer?.Layer;
            var hasLayer = layer != null;
            Debug.Log($"LayerSelectedChanged: hasLayer: {hasLayer}");
            if (hasLayer)
            {
                _importModalContent.DataSourceLabel.text = layer.DataSource.Name;
                _importModalContent.DataSourceIcon.sprite = layer.DataSource.Icon;
                _importModalContent.SubLayerLabel.text = layer.Layer.Name;
            }

            ValidateTabs();
            RefreshSelectedLayerUi();
        }

        /// <summary>
        /// Rebuilds the preview from the remapped features. When excludeInvalidAndExcluded is true,
        /// only included and valid features are shown.
        /// </summary>
        protected void DrawObjectPreview(bool excludeInvalidAndExcluded = false)
        {
            ClearPreviewItems();

            try
            {
                if (excludeInvalidAndExcluded)
                {
                    _importModalContent.FeaturePreviewLayout.InitLayout(_importModel.RemappedFeatures
                        .Where(f => f.Include.Value && f.IsValid));
                }
                else
                {
                    _importModalContent.FeaturePreviewLayout.InitLayout(_importModel.RemappedFeatures);
                }
            }
            catch (Exception)
            {
                // The exception is logged and rethrown, so the caller still receives it and
                // RefreshSidePanelSize below does not run.
                Console.WriteLine(
                    $"Error in DrawObjectPreview, amount of vertices is greater than 65000");
                throw;
            }

            RefreshSidePanelSize();
        }

        /// <summary>
        /// Starts the upload. It requires a selected layer or the AssetValid state. It switches to
        /// the upload tab, marks Uploading, shows only included and valid features, creates the
        /// loader, links each included feature model to its feature loader, and then shows the
        /// progress and the target layer buttons.
        /// </summary>
        protected virtual void SaveAndDrawContent()
        {
            if (SelectedLayer == null && ImportState.Value != State.AssetValid)
            {
                Debug.LogError("Selected layer is null");
                return;
            }

            SetTab(UploadTabIndex);

            ImportState.Value = State.Uploading;

            DrawObjectPreview(excludeInvalidAndExcluded: true);

            // The loader receives the mapped collection's features, not the raw imported ones.
            var loader = new ImportLoader(SelectedLayer, _importModel.GetMappedCollection().Features.ToArray());
            foreach (var importModel in _importModel.RemappedFeatures)
            {
                if (importModel.Include.Value)
                {
                    // Matched by Id; an included feature with no matching loader gets null.
                    var l = loader.FeatureImportLoaders.FirstOrDefault(l => l.Id.Equals(importModel.Id));
                    importModel.Loader.Value = l;
                }
            }

            // The closure captures this loader, so CheckFinishImport can tell whether it is still
            // the one on screen.
            loader.AllFinished.OnTrue += () => CheckFinishImport(loader);

            SubscribeLoader(loader);

            InitializeLayerInputButton();
        }

        /// <summary>
        /// Always shows the loader's status message and disposes the loader. The state moves to
        /// UploadSuccessful and the last tab opens only if this loader is still the rendered one.
        /// </summary>
        private void CheckFinishImport(ImportLoader importLoader)
        {
            AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage(
                importLoader.GetStatusMessage(),
                MainCanvasUtility.ActionType.None
            );

            if (RenderedImportLoader == importLoader)
            {
                ImportState.Value = State.UploadSuccessful;
                ValidateTabs();
                // The index of the last key, which equals Tabs.Count - 1; with 6 tabs this is 5.
                int index = Tabs.Keys.ToList().IndexOf(Tabs.Keys.Last());
                SetTab(index);
            }

            importLoader.Dispose();
        }

        /// <summary>
        /// Binds the single-selection list to the search-result collection; later calls return
        /// early.
        /// </summary>
        protected void InitializeMapObjectList()
        {
            if (_isMapObjectListInitiated)
                return;


            var mapObjectListSettings = new MapObjectList.Settings(
                MapObjectList.Type.SingleSelection,
                true, false, true, false
            );

            _importModalContent.MapObjectList.Init(_cosmosItemWatchableList,
                mapObjectListSettings,
                null
            );
            _isMapObjectListInitiated = true;
        }

        private void RefreshMapObjectList()
        {
            _cosmosItemWatchableList.Clear();
            _importModalContent.MapObjectList.TryRefresh();
        }

        /// <summary>
        /// Returns only when the list exists and has no selection. Only the first selected object
        /// is used, and one that is not a CosmosItem arrives as null, which resets the selection.
        /// </summary>
        protected void MapObjectListAssetSelected()
        {
            if (_importModalContent.MapObjectList != null &&
                _importModalContent.MapObjectList.SelectedMapObjects == null)
                return;

            var mapObjects = _importModalContent.MapObjectList.SelectedMapObjects.ToArray();
            if (mapObjects.Length != 0)
                AssetSelectedChanged(mapObjects[0] as CosmosItem);
        }

        /// <summary>
        /// Null returns to AssetSelection; otherwise the state becomes AssetValid and the summary
        /// is filled. Both states sit below LayerValid, so the closing ValidateTabs call may
        /// replace the state just set with the furthest step its own checks find.
        /// </summary>
        protected virtual void AssetSelectedChanged(CosmosItem asset)
        {
            if (asset == null)
            {
                ImportState.Value = State.AssetSelection;
                AssetSelected = null;
            }
            else
            {
                ImportState.Value = State.AssetValid;
                AssetSelected = asset;
                RefreshAssetSelectedUi(AssetSelected);
            }

            RefreshSidePanelSize();
            RefreshCreateButtonEnabled();
            ValidateTabs();
        }

        /// <summary>
        /// Only fills the summary for a non-null item. Which summary elements are visible is
        /// decided from AssetSelected in EnableAssetSummaryUi.
        /// </summary>
        protected virtual void RefreshAssetSelectedUi(CosmosItem item)
        {
            if (item != null)
            {
                EnableAssetSummaryUi(false);
                UpdateAssetSummaryUi(item);
            }
        }

        /// <summary>
        /// Builds read-only buttons for the target data source and sublayer at the top of the side
        /// panel. It expects a data source whose name equals DataSourceLabel's text; the sublayer
        /// button is made for the sublayer whose name matches SubLayerLabel's text. The plain
        /// labels are then hidden in favour of the buttons.
        /// </summary>
        protected void InitializeLayerInputButton()
        {
            var settings = new LayersLayout.Settings()
            {
                ShowFavourite = false,
                ShowOptions = true,
                ShowCreateDrawers = false,
                ShowLoading = true,
                AvailableDataTypes = DataTypeExtensions.All,
                RestrictDataTypeSelection = false,
                RestrictedDataType = DataType.NotSet,
            };

            IEditableDataSource editableDataSource = null;
            // If several data sources share the label's name, the last one wins.
            AppManagers.Singleton<DataManager>.Instance.DataSources.ForEach(dataSource =>
            {
                if (dataSource.Name == _importModalContent.DataSourceLabel.text)
                {
                    editableDataSource = dataSource;
                }
            });

            _layerButton = Instantiate(_importModalContent.LayerInputButtonPrefab, _importModalContent.SidePanel);
            _layerButton.transform.SetAsFirstSibling();
            _layerButton.InitDataSource(editableDataSource, settings);

            editableDataSource.SubLayers.ForEach(sublayer =>
            {
                if (sublayer.Name == _importModalContent.SubLayerLabel.text)
                {
                    _subLayerButton = Instantiate(_importModalContent.LayerInputButtonPrefab,
                        _layerButton.SubContainer);
                    _subLayerButton.RectTr.localScale = Vector3.one;
                    _subLayerButton.InitLayer(editableDataSource, sublayer, settings);
                    _subLayerButton.SetInteractivitySettings(settings);
                }
            });

            _layerButton.SetExpanded(true);
            // Forces every child of the expanded button visible, including the sublayer button
            // just added.
            foreach (Transform child in _layerButton.SubContainer)
            {
                child.gameObject.SetActive(true);
            }

            _importModalContent.DataSourceLabel.transform.parent.gameObject.SetActive(false);
            _importModalContent.SubLayerLabel.transform.parent.gameObject.SetActive(false);

            // For the matching sublayer, the map object is shown now if already loaded and again
            // on each later state change.
            editableDataSource.SubLayers.ForEach(sublayer =>
            {
                if (sublayer.Name == _importModalContent.SubLayerLabel.text)
                {
                    if (sublayer.State.Value == LoadingState.Loaded)
                        ShowMapObjectForSublayer(sublayer);
                    sublayer.State.OnValueChanged -= () => ShowMapObjectForSublayer(sublayer);
                    sublayer.State.OnValueChanged += () => ShowMapObjectForSublayer(sublayer);
                }
            });
        }

        /// <summary>
        /// Needs a selected asset. The action layout is hidden while the sublayer is not loaded.
        /// Once loaded, the asset's map object is looked up by ReferenceContentId and shown with
        /// actions; if none is found, the layout is left as it was.
        /// </summary>
        private void ShowMapObjectForSublayer(IEditableSublayer sublayer)
        {
            if (AssetSelected == null)
                return;

            if (sublayer.State.Value != LoadingState.Loaded)
            {
                _importModalContent.MapObjectActionLayout.gameObject.SetActive(false);
                return;
            }

            var mapObject = AppManagers.Singleton<ContentManager>.Instance
                .FindMapObject(AssetSelected.ReferenceContentId);
            if (mapObject != null)
            {
                _importModalContent.MapObjectActionLayout.gameObject.SetActive(true);
                _importModalContent.MapObjectActionLayout.InitBase();
                _importModalContent.MapObjectActionLayout.InitMapObject(mapObject);
                _importModalContent.MapObjectActionLayout.SetTheme(ApplicationSettings.Theme.UiStyle);
                _importModalContent.MapObjectActionLayout.SetVisible(true);
            }
        }

        /// <summary>
        /// The name is always shown. Source and sublayer details are filled only when
        /// DataSourceName is set, which GenerateListFromCosmosItems does for items found in a
        /// loaded sublayer. All three icons use the data source icon.
        /// </summary>
        protected void UpdateAssetSummaryUi(CosmosItem item)
        {
            _importModalContent.AssetLabel.text = item.Name ?? "";
            if (item.DataSourceName == null)
            {
                return;
            }

            _importModalContent.DataSourceLabel.text = item.DataSourceName;
            _importModalContent.DataSourceIcon.sprite = item.DataSourceIcon;
            _importModalContent.SubLayerIcon.sprite = item.DataSourceIcon;
            _importModalContent.SubLayerLabel.text = item.SublayerName;
            _importModalContent.SelectedAssetIcon.sprite = item.DataSourceIcon;
        }

        /// <summary>
        /// Always hides the entry counter and its icon. Source, sublayer and asset labels and the
        /// profile header show exactly when an asset is selected, and the sublayer border shows
        /// when none is.
        /// </summary>
        protected void EnableAssetSummaryUi(bool enable)
        {
            _importModalContent.DataTypeCounter.transform.parent.gameObject.SetActive(false);
            _importModalContent.DataTypeCounterIcon.gameObject.SetActive(false);
            _importModalContent.SubLayerBorder.gameObject.SetActive(AssetSelected == null);
            _importModalContent.DataSourceLabel.rectTransform.parent.gameObject.SetActive(AssetSelected != null);
            _importModalContent.SubLayerLabel.rectTransform.parent.gameObject.SetActive(AssetSelected != null);
            _importModalContent.AssetLabel.transform.parent.gameObject.SetActive(AssetSelected != null);
            _importModalContent.ProfileInfoHeader.gameObject.SetActive(AssetSelected != null);
        }

        /// <summary>
        /// Clears the search field and the remembered text, hides the result message and clear
        /// button, empties the list and returns the state to AssetSelection.
        /// </summary>
        protected void ClearSearchForAsset()
        {
            _importModalContent.ItemInputFieldSearch.text = "";
            LatestSearch = "";
            _importModalContent.SearchText.gameObject.SetActive(false);
            _importModalContent.ClearSearchButton.gameObject.SetActive(false);
            RefreshMapObjectList();
            AssetSelectedChanged(null);
        }

        /// <summary>
        /// The clear button appears for any input, but a search runs only for text longer than 2
        /// characters that differs from the last search. Example: "ab" does nothing, "abc"
        /// searches, and a second "abc" is ignored.
        /// </summary>
        protected void SearchForAsset(string text, bool showLoadingBar, Func<CosmosItem, bool> filter = null)
        {
            _importModalContent.ClearSearchButton.gameObject.SetActive(true);
            if (text.Length > 2 && text != LatestSearch)
            {
                LatestSearch = text;
                _importModalContent.SearchText.gameObject.SetActive(false);
                _importModalContent.AssetLoadingBar.gameObject.SetActive(showLoadingBar);
                AssetSelectedChanged(null);
                SearchCosmosItemsByName(text, filter);
            }
        }

        /// <summary>
        /// Empties the list, then tags the request with a new Guid. Only the response whose id
        /// matches the latest Guid is processed, so a slower answer to an older search cannot
        /// overwrite newer results.
        /// </summary>
        private void SearchCosmosItemsByName(string name, Func<CosmosItem, bool> filter = null)
        {
            RefreshMapObjectList();
            LatestSearchRequestId = Guid.NewGuid();
            AppManagers.SessionManager.Instance.WebClient.GetCosmosItemsFromName(name, LatestSearchRequestId,
                (req, res, responseId) =>
                {
                    if (responseId.Equals(LatestSearchRequestId))
                    {
                        GenerateListFromCosmosItems(name, req, res, filter);
                    }
                }
            );
        }

        /// <summary>
        /// Deserialises the response wrapper, then deserialises its result field into CosmosItems,
        /// applies the optional filter and tags each item with the data source and sublayer whose
        /// content contains its ContentId. A later matching sublayer overwrites an earlier one. An
        /// empty result shows a "No results" message. A failed response is only logged, and the
        /// asset loading bar stays as it was.
        /// </summary>
        private void GenerateListFromCosmosItems(string searchText, BestHTTP.HTTPRequest req,
            BestHTTP.HTTPResponse res, Func<CosmosItem, bool> filter = null)
        {
            if (res.IsNonNullAndSuccess())
            {
                var data = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText);
                var cosmosItemList =
                    JsonConvert.DeserializeObject<List<CosmosItem>>(data.result.ToString());
                if (filter != null)
                {
                    cosmosItemList = cosmosItemList.Where(filter).ToList();
                }

                if (cosmosItemList != null && cosmosItemList.Any())
                {
                    foreach (var cosmosItem in cosmosItemList)
                    {
                        foreach (var dataSource in AppManagers.Singleton<DataManager>.Instance.DataSources)
                        {
                            foreach (var sublayer in dataSource.SubLayers)
                            {
                                if (sublayer.LayerContent.Contains(cosmosItem.ContentId))
                                {
                                    cosmosItem.SetSublayerInfo(
                                        sublayer.Parent.Name,
                                        sublayer.Name,
                                        sublayer.Parent.Icon
                                    );
                                }
                            }
                        }
                    }

                    _cosmosItemWatchableList.ReplaceAllWith(cosmosItemList, false);
                    _importModalContent.MapObjectList.TryRefresh();
                    _importModalContent.AssetLoadingBar.gameObject.SetActive(false);
                }
                else
                {
                    _importModalContent.SearchText.text = "No results found for " + searchText;
                    _importModalContent.SearchText.gameObject.SetActive(true);
                    _importModalContent.AssetLoadingBar.gameObject.SetActive(false);
                }

                return;
            }

            Debug.LogError(res.FormatMessage());
        }

        /// <summary>
        /// Appends rather than replaces, so messages accumulate until ClearUi empties the text.
        /// Null or empty input shows a default message.
        /// </summary>
        protected void ShowErrorMessage(string errorMessage)
        {
            _importModalContent.ErrorTextTmp.gameObject.SetActive(true);
            _importModalContent.ErrorTextTmp.text +=
                string.IsNullOrEmpty(errorMessage) ? "Something went wrong processing this file" : errorMessage;
            _importModalContent.ErrorTextTmp.color = ApplicationSettings.Theme.UiStyle.UiRed;
            _importModalContent.LoadingBar.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shown only on the second-to-last tab in the LayerValid state, and clickable only with at
        /// least one included entry. Example: with 6 tabs it can appear on tab 4 only.
        /// </summary>
        protected virtual void RefreshCreateButtonEnabled()
        {
            _importModalContent.CreateButton.gameObject.SetActive(
                ActiveTabIndex == TabButtons.Length - 2 && ImportState.Value == State.LayerValid);
            _importModalContent.CreateButton.interactable =
                _importModel != null && _importModel.IncludedEntryCount > 0;
        }

        /// <summary>
        /// Indents a WKT string by bracket depth, two spaces per level, breaking after '[' and ','
        /// and before ']', except inside double quotes. Example: A[B,C] becomes "A[", "  B,", "
        /// C", "]" on separate lines. Null or whitespace input returns an empty string.
        /// </summary>
        private string FormatWktPretty(string wkt)
        {
            if (string.IsNullOrWhiteSpace(wkt))
                return string.Empty;

            var sb = new StringBuilder();
            var indent = 0;
            bool inQuotes = false;

            for (int i = 0; i < wkt.Length; i++)
            {
                char c = wkt[i];

                switch (c)
                {
                    case '[':
                        sb.Append(c);
                        if (!inQuotes)
                        {
                            indent++;
                            sb.AppendLine();
                            sb.Append(new string(' ', indent * 2));
                        }

                        break;

                    case ']':
                        if (!inQuotes)
                        {
                            indent--;
                            sb.AppendLine();
                            sb.Append(new string(' ', indent * 2));
                        }

                        sb.Append(c);
                        break;

                    case ',':
                        sb.Append(c);
                        if (!inQuotes)
                        {
                            sb.AppendLine();
                            sb.Append(new string(' ', indent * 2));
                        }

                        break;

                    case '"':
                        sb.Append(c);
                        inQuotes = !inQuotes;
                        break;

                    default:
                        sb.Append(c);
                        break;
                }
            }

            return sb.ToString();
        }

        #endregion
    }
}
