/*
 * Drives an editable form for one prospect's record. OpenAndSetCurrent loads the stored record
 * through the prospect manager, SetInput writes it into the widgets, and GetCurrent builds a fresh
 * record from the widgets for saving and exporting. Each field has a reader, a saved-value getter
 * against _lastSavedProspect and a setter. When the shared form-validation switch is on, these
 * feed InputValidationElement instances whose unsaved-change flags decide whether the save button
 * is enabled; otherwise any widget change enables it. Up to three cases live in three fixed
 * ProspectCaseInput slots whose case numbers encode how many are active, and AddCase, DeleteCase
 * and SwapCases keep those numbers and the slot contents in step. Writes made from code set
 * _isInitializingProspect or _pauseChange so they do not count as user edits.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using BestHTTP;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.Import.FileParsers;
using Dorvorio.IO.NOD.Prospects;
using Dorvorio.IO.utils;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.GeoJson.Models;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Utils;
using Dorvorio.Shared.Models.NOD.Prospect;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Michsky.UI.ModernUIPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sirenix.Utilities;

using UnityEngine;
using UnityEngine.UI;

using TMPro;
using MainCanvasUtility = Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ProspectData
{
    public class ProspectDataModal : ModalBase
    {
        #region UI
        /// <summary>
        /// These four texts are only written by SetInput, which resets each to "No data" whenever a
        /// prospect is shown or saved.
        /// </summary>
        [SerializeField] private TMP_Text _nodPlay;
        [SerializeField] private TMP_Text _nodNewPlay;
        [SerializeField] private TMP_Text _nodApproved;
        [SerializeField] private TMP_Text _nodOutsidePlay;

        [Space]
        [SerializeField] private LabeledElement _nameInput;

        [Header("Base")]
        [SerializeField] private LabeledElement _blockInput;
        [SerializeField] private LabeledElement _typeInput;

        [Header("Specs")]
        [SerializeField] private LabeledElement _repCompInput;
        [SerializeField] private LabeledElement _assYearInput;
        [SerializeField] private LabeledElement _structuralElementInput;
        [SerializeField] private LabeledElement _trapTypeInput;
        [SerializeField] private LabeledElement _waterDepthInput;
        [SerializeField] private LabeledElement _seismicDatabaseInput;
        [SerializeField] private LabeledElement _refDocInput;

        [Header("Reservoir")]
        [SerializeField] private LabeledElement _resChronoFromInput;
        [SerializeField] private LabeledElement _resLithoFromInput;
        [SerializeField] private LabeledElement _sourceRockChronoPriInput;
        [SerializeField] private LabeledElement _sourceRockLithoPriInput;
        [SerializeField] private LabeledElement _sealChronoInput;
        [SerializeField] private LabeledElement _resChronoToInput;
        [SerializeField] private LabeledElement _resLithoToInput;
        [SerializeField] private LabeledElement _sourceRockChronoSecInput;
        [SerializeField] private LabeledElement _sourceRockLithoSecInput;
        [SerializeField] private LabeledElement _sealLithoInput;

        [Header("Probability")]
        [SerializeField] private LabeledElement _probTotalInput;
        [SerializeField] private LabeledElement _oilCaseInput;
        [SerializeField] private LabeledElement _gasCaseInput;
        [SerializeField] private LabeledElement _oilAndGasCaseInput;
        [SerializeField] private LabeledElement _resP1Input;
        [SerializeField] private LabeledElement _trapP2Input;
        [SerializeField] private LabeledElement _chargeP3Input;
        [SerializeField] private LabeledElement _retentionP4Input;
        [Space]
        [SerializeField] private Button _probabilityAutoSumButton;
        /// <summary>
        /// Shown when a factor is outside 0..1 or their product is outside 0..1 or NaN; see
        /// ToggleProbabilityWarningImage.
        /// </summary>
        [SerializeField] private Image _probabilityWarningIcon;
        /// <summary>
        /// Shown when oil, gas and oil-and-gas case values are more than 0.05 away from a sum of 1,
        /// or any is NaN.
        /// </summary>
        [SerializeField] private Image _probabilityCaseWarningIcon;

        [Header("Cases")]
        [SerializeField] private Button _case1TabButton;
        [SerializeField] private Button _case2TabButton;
        [SerializeField] private Button _case3TabButton;
        [SerializeField] private Image _tabsBorder;
        /// <summary>
        /// Hidden by RefreshAddCaseButton once all three slots hold a numbered case.
        /// </summary>
        [SerializeField] private Button _addCaseButton;
        [Space]
        [SerializeField] private Button _swapCase1To2Button;
        [SerializeField] private Button _swapCase2To1Button;
        [SerializeField] private Button _swapCase2To3Button;
        [SerializeField] private Button _swapCase3To2Button;
        [Space]
        [SerializeField] private RectTransform _casesContentContainer;
        /// <summary>
        /// Fixed slots for cases one to three; a slot whose case number is OneOfOne in slot 2 or 3
        /// counts as unused.
        /// </summary>
        [SerializeField] private ProspectCaseInput _case1Input;
        [SerializeField] private ProspectCaseInput _case2Input;
        [SerializeField] private ProspectCaseInput _case3Input;

        [Header("Bonus")]
        [SerializeField] private LabeledElement _sourceInput;
        [SerializeField] private LabeledElement _evaluationInput;
        [SerializeField] private LabeledElement _resultInput;
        [SerializeField] private LabeledElement _mainRiskInput;
        [SerializeField] private LabeledElement _playInput;
        /// <summary>
        /// Geox ID text; blank reads as NpdProspect.DefaultNullIntValue and other non-numeric text
        /// reads as 0 (see ParseGeoxId).
        /// </summary>
        [SerializeField] private LabeledElement _geoxIdInput;
        [SerializeField] private LabeledElement _repIdInput;
        [SerializeField] private LabeledElement _belongsToLicenceInput;
        /// <summary>
        /// Only supplies the rect used for the license-reference validation indicator; the value
        /// itself comes from _licenceReferenceUi.
        /// </summary>
        [SerializeField] private LabeledElement _licenceReferenceInput;
        /// <summary>
        /// Holds the selected license ContentIdentifier; its option list is filled by
        /// GetPossibleLicenceRefValues.
        /// </summary>
        [SerializeField] private MapObjectReferenceSelectionUi _licenceReferenceUi;

        [Space]
        [SerializeField] private Button _saveButton;
        /// <summary>
        /// Visible from the start of Save until the update callback returns.
        /// </summary>
        [SerializeField] private UIManagerProgressBarLoop _savingLoadingBar;

        [Space]
        [SerializeField] private CanvasGroup _inputCanvasGroup;

        [Space]
        [SerializeField] private Sprite _tabSprite;

        [Space]
        [SerializeField] private FadeableElement _inputFader;
        [SerializeField] private UIManagerProgressBarLoop _loadingBar;
        [SerializeField] private TMP_Text _messageText;

        [Space]
        [SerializeField] private OverwritePolygonWindow _overwritePolygonWindow;

        /// <summary>
        /// Filled once by InitValidation, including the validators that the three case inputs
        /// append; RefreshCanSave and RefreshInputValidators iterate it.
        /// </summary>
        private readonly List<IInputValidationElement> _inputValidators = new List<IInputValidationElement>();

        /// <summary>
        /// Set by AddCase, DeleteCase and SwapCases; in validation mode it makes the form savable
        /// even when no field validator reports a change.
        /// </summary>
        private readonly BoolWatchable _hasCaseChanges = new BoolWatchable();

        /// <summary>
        /// Only subscribed in InitChangedEvents, so in validation mode InvokeInputChange reaches no
        /// handler.
        /// </summary>
        private Action _onAnyInputChange;

        /// <summary>
        /// Raised after a loaded record with a matching content ID has been written into the form.
        /// </summary>
        public Action OnProspectDataLoaded;
        /// <summary>
        /// Raised after a successful save, once the saved record has become the new baseline.
        /// </summary>
        public Action OnProspectDataSaved;

        /// <summary>
        /// Reused buffer of license choices; it is cleared and refilled on each load before being
        /// passed to _licenceReferenceUi.
        /// </summary>
        private readonly List<ContentIdentifier> _possibleLicenceContentIdentifiers = new List<ContentIdentifier>();
        #endregion

        #region Stylables
        [Header("Stylables")]
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private Image _bonusInputBg;

        /// <summary>
        /// Component caches gathered in Init with inactive children included, used by SetTheme,
        /// ClearAllInput and InitChangedEvents.
        /// </summary>
        private TMP_Text[] _textTmp = null;
        private TMP_InputField[] _inputFields = null;
        private TMP_Dropdown[] _dropdowns = null;
        private LabeledElement[] _labeledElements = null;
        private SearchableDropdown[] _searchDropdowns = null;
        #endregion

        #region Sprites

        [Header("Sprites")]
        [SerializeField]
        private Sprite _importGeoxSprite;
        [SerializeField]
        private Sprite _importRepSprite;
        [SerializeField]
        private Sprite _importPolygonSprite;
        [SerializeField]
        private Sprite _importDataSprite;
        [SerializeField]
        private Sprite _exportSprite;

        #endregion

        #region Private fields

        /// <summary>
        /// Object and content IDs plus geometry of the loaded record; GetCurrent copies them into
        /// the saved record unchanged.
        /// </summary>
        private int _currentProspectObjectId;
        private Guid _currentProspectId;
        private MultiPolygon _currentProspectGeo;
        /// <summary>
        /// The map object being edited; its P10Geo and P90Geo are the source of the P10 and P90
        /// polygons that GetCurrent saves.
        /// </summary>
        private Prospect _currentProspect;
        /// <summary>
        /// Baseline for every GetSaved accessor; null from OpenAndSetCurrent until SetInput runs,
        /// and replaced after each successful save.
        /// </summary>
        private INpdProspect _lastSavedProspect;
        /// <summary>
        /// Template download URL; set by GetProspectProperties and again inside ExportExcelFile
        /// before each export.
        /// </summary>
        private string _excelTemplateUrl;
        /// <summary>
        /// Editing permission passed to OpenAndSetCurrent; it gates the import options, the Geox
        /// and REP flags, case editing and RefreshCanSave.
        /// </summary>
        private bool _allowEditing;
        /// <summary>
        /// Scene bridge whose file events are used only by the multi-file spreadsheet import.
        /// </summary>
        private BrowserBridge _bridge;
        private IProspectManager _prospectMan;
        /// <summary>
        /// True while a cloud load is in flight; validators receive it, RefreshLoadingVisuals
        /// follows it, and turning false schedules an indicator refresh.
        /// </summary>
        private readonly BoolWatchable _isLoadingData = new BoolWatchable();
        /// <summary>
        /// Tells the validators whether a baseline record exists; SetInput sets it true and failed
        /// loads or imports set it false.
        /// </summary>
        private readonly BoolWatchable _hasData = new BoolWatchable();

        /// <summary>
        /// Set from the load callback; keeps the input fader hidden after a failed load.
        /// </summary>
        private bool _errorLoadingData = false;
        /// <summary>
        /// Options-menu flags recomputed from the Geox ID and REP ID text on end of edit and on
        /// each SetInput.
        /// </summary>
        private bool _canImportGeox;

        private bool _canLaunchRep;

        /// <summary>
        /// Expected and parsed counts for a spreadsheet import; Reset runs once the parsed count
        /// reaches the expected count.
        /// </summary>
        private int _numberOfFilesToLoad;
        private int _numberOfFilesLoaded;

        /// <summary>
        /// PlayerPrefs key for the REP executable path; DefaultRepPath is used when that key has no
        /// value.
        /// </summary>
        private const string RepExecutableKey = "RepExecutablePath";
        private const string DefaultRepPath = "C://logicomep//REP5//rep5.exe";

        #endregion

        #region Public Overrides

        /// <summary>
        /// Header follows the map object's name, or is empty before any prospect is set.
        /// </summary>
        public override string ModalHeader => _currentProspect?.Name.Value ?? "";
        public override string ModalSubHeader => "Prospect Data (NOD template)";

        public override Vector2 ModalSize => new Vector2(710f, 610f);
        public override bool AllowFullscreenStretch => true;


        /// <summary>
        /// Reports unsaved changes exactly when the save button is interactable, so it shares
        /// RefreshCanSave's rules; in non-validation mode any edit turns it on.
        /// </summary>
        public override bool HasUnsavedChanges => _saveButton.interactable;

        public override IMenuRow[] Options
        {
            get
            {
                // Materialises the lazy sequence each time the menu reads it, so the options
                // reflect the current flags.
                return GetOptions()?.ToArray();
            }
        }

        private IEnumerable<IMenuRow> GetOptions()
        {
            // The import actions appear only when editing is allowed; Geox and REP entries
            // additionally need their flags, while export is listed in every case.
            if (_allowEditing)
            {
                if (_canImportGeox)
                {
                    yield return new LabeledAction("Import data from Geox", _importGeoxSprite, TryFetchFromGeox);
                }

                if (_canLaunchRep)
                {
                    yield return new LabeledAction("Open in REP", _importRepSprite, LaunchRep);
                }

                yield return new LabeledAction("Import data from Excel", _importDataSprite,
                    ImportExcelFile);
                yield return new LabeledAction("Import shape", _importPolygonSprite, ImportShape);
            }

            // Export is listed but stays disabled until SetCanExport(true) has run after the
            // template URL resolved.
            yield return new LabeledAction("Export Excel", _exportSprite, ExportExcelFile)
            {
                IsInteractable = _canExport
            };
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// A new array on each access, ordered by slot, so index i matches CaseInputsTabButtons[i]
        /// and SetCaseTabActive(i).
        /// </summary>
        private ProspectCaseInput[] CaseInputs => new[] { _case1Input, _case2Input, _case3Input };

        private Button[] CaseInputsTabButtons => new[] { _case1TabButton, _case2TabButton, _case3TabButton };

        #endregion

        #region Validation Accessors

        /// <summary>
        /// Used as the rule of the shared non-empty validator; public and static so the rule holds
        /// no instance state.
        /// </summary>
        public static bool RequiredNonEmptyText(string input) => !input.IsNullOrEmpty();

        #region Prospect Name

        /// <summary>
        /// Each field below has a reader for the widget value, a GetSaved accessor on
        /// _lastSavedProspect and a setter; validators compare reader and saved value to detect
        /// unsaved changes.
        /// </summary>
        private string ProspectName => _nameInput.InputFieldTmp.text;

        /// <summary>
        /// Needs _lastSavedProspect to be set; validators reading it before SetInput would hit a
        /// null baseline.
        /// </summary>
        private string GetSavedProspectName() => _lastSavedProspect.Name;

        private void SetProspectName(string input) => _nameInput.InputFieldTmp.text = input;

        #endregion

        #region Block

        private string Block => _blockInput.InputFieldTmp.text;

        private string GetSavedBlock() => _lastSavedProspect.Block;

        private void SetBlock(string input) => _blockInput.InputFieldTmp.text = input;

        #endregion

        #region Type

        /// <summary>
        /// The dropdown index is cast straight to the enum, and Init fills the options from
        /// Enum.GetNames, which lists names in value order; the round trip holds only while the
        /// values run 0, 1, 2 in that order.
        /// </summary>
        private ProspectType Type => (ProspectType)_typeInput.DropdownTmp.value;

        private ProspectType GetSavedType() => _lastSavedProspect.ProspectType;

        /// <summary>
        /// The setter writes the enum's integer as the dropdown index, the inverse of the reader's
        /// cast.
        /// </summary>
        private void SetType(ProspectType input) => _typeInput.DropdownTmp.value = (int)input;

        #endregion

        #region ReportedByCompany

        private string ReportedByCompany => _repCompInput.InputFieldTmp.text;

        private string GetSavedReportedByCompany() => _lastSavedProspect.ReportedByCompany;

        private void SetReportedByCompany(string input) => _repCompInput.InputFieldTmp.text = input;

        #endregion

        #region AssessmentYear

        /// <summary>
        /// The year field is parsed with the ParseInt extension on every read.
        /// </summary>
        private int AssessmentYear => _assYearInput.InputFieldTmp.text.ParseInt();

        private int GetSavedAssessmentYear() => _lastSavedProspect.AssessmentYear;

        private void SetAssessmentYear(int input) => _assYearInput.InputFieldTmp.text = input.ToString();

        /// <summary>
        /// Accepts years 1 to 9999 inclusive; for example 0 and 10000 fail while 9999 passes.
        /// </summary>
        private bool ValidateAssessmentYear(int value) => value > 0 && value < 10000;

        #endregion

        #region StructuralElement

        private string StructuralElement => _structuralElementInput.InputFieldTmp.text;

        private string GetSavedStructuralElement() => _lastSavedProspect.StructuralElement;

        private void SetStructuralElement(string input) => _structuralElementInput.InputFieldTmp.text = input;

        #endregion

        #region TrapType

        private string TrapType => _trapTypeInput.InputFieldTmp.text;

        private string GetSavedTrapType() => _lastSavedProspect.TypeOfTrap;

        private void SetTrapType(string input) => _trapTypeInput.InputFieldTmp.text = input;

        #endregion

        #region WaterDepth

        /// <summary>
        /// Parsed through ParseInput, so an empty field becomes NaN and a float value is widened to
        /// double.
        /// </summary>
        private double WaterDepth => ParseInput(_waterDepthInput.InputFieldTmp);

        private double GetSavedWaterDepth() => _lastSavedProspect.WaterDepthMeterMsl;

        /// <summary>
        /// Water depth is written through FormatComma with 2 as argument, independent of
        /// NumProbabilityDecimals.
        /// </summary>
        private void SetWaterDepth(double input) => _waterDepthInput.InputFieldTmp.text = input.FormatComma(2);

        #endregion

        #region SeismicDatabase

        /// <summary>
        /// The dropdown index is mapped through ParsePrettySeismicDbName, so index 2 ("Not set") or
        /// any unexpected index reads as NotSet.
        /// </summary>
        private SeismicDatabase SeismicDatabase => ParsePrettySeismicDbName(_seismicDatabaseInput.DropdownTmp.value);

        private SeismicDatabase GetSavedSeismicDatabase() => _lastSavedProspect.SeismicDatabase;

        /// <summary>
        /// The setter casts the enum to an index directly, so a round trip matches the reader only
        /// while the enum's numeric values follow the option order of GetPrettySeismicDbNames.
        /// </summary>
        private void SetSeismicDatabase(SeismicDatabase input) => _seismicDatabaseInput.DropdownTmp.value = (int)input;

        #endregion

        #region ReferenceDocument

        private string ReferenceDocument => _refDocInput.InputFieldTmp.text;

        private string GetSavedReferenceDocument() => _lastSavedProspect.ReferenceDocument;

        private void SetReferenceDocument(string input) => _refDocInput.InputFieldTmp.text = input;

        #endregion

        #region ReservoirChronoFrom

        private string ReservoirChronoFrom => _resChronoFromInput.InputFieldTmp.text;

        /// <summary>
        /// The reservoir getters read _lastSavedProspect.Reservoir, so they need both the baseline
        /// and its Reservoir to be non-null.
        /// </summary>
        private string GetSavedReservoirChronoFrom() => _lastSavedProspect.Reservoir.ReservoirChronoFrom;

        private void SetReservoirChronoFrom(string input) => _resChronoFromInput.InputFieldTmp.text = input;

        #endregion

        #region ReservoirLithoFrom

        private string ReservoirLithoFrom => _resLithoFromInput.InputFieldTmp.text;

        private string GetSavedReservoirLithoFrom() => _lastSavedProspect.Reservoir.ReservoirLithoFrom;

        private void SetReservoirLithoFrom(string input) => _resLithoFromInput.InputFieldTmp.text = input;

        #endregion

        #region SourceRockChronoPrimary

        private string SourceRockChronoPrimary => _sourceRockChronoPriInput.InputFieldTmp.text;

        private string GetSavedSourceRockChronoPrimary() => _lastSavedProspect.Reservoir.SourceRockChronoPrimary;

        private void SetSourceRockChronoPrimary(string input) => _sourceRockChronoPriInput.InputFieldTmp.text = input;

        #endregion

        #region SourceRockLithoPrimary

        private string SourceRockLithoPrimary => _sourceRockLithoPriInput.InputFieldTmp.text;

        private string GetSavedSourceRockLithoPrimary() => _lastSavedProspect.Reservoir.SourceRockLithoPrimary;

        private void SetSourceRockLithoPrimary(string input) => _sourceRockLithoPriInput.InputFieldTmp.text = input;

        #endregion

        #region SealChrono

        private string SealChrono => _sealChronoInput.InputFieldTmp.text;

        private string GetSavedSealChrono() => _lastSavedProspect.Reservoir.SealChrono;

        private void SetSealChrono(string input) => _sealChronoInput.InputFieldTmp.text = input;

        #endregion

        #region ReservoirChronoTo

        private string ReservoirChronoTo => _resChronoToInput.InputFieldTmp.text;

        private string GetSavedReservoirChronoTo() => _lastSavedProspect.Reservoir.ReservoirChronoTo;

        private void SetReservoirChronoTo(string input) => _resChronoToInput.InputFieldTmp.text = input;

        #endregion

        #region ReservoirLithoTo

        private string ReservoirLithoTo => _resLithoToInput.InputFieldTmp.text;

        private string GetSavedReservoirLithoTo() => _lastSavedProspect.Reservoir.ReservoirLithoTo;

        private void SetReservoirLithoTo(string input) => _resLithoToInput.InputFieldTmp.text = input;

        #endregion

        #region SourceRockChronoSecondary

        private string SourceRockChronoSecondary => _sourceRockChronoSecInput.InputFieldTmp.text;

        private string GetSavedSourceRockChronoSecondary() => _lastSavedProspect.Reservoir.SourceRockChronoSecondary;

        private void SetSourceRockChronoSecondary(string input) => _sourceRockChronoSecInput.InputFieldTmp.text = input;

        #endregion

        #region SourceRockLithoSecondary

        private string SourceRockLithoSecondary => _sourceRockLithoSecInput.InputFieldTmp.text;

        private string GetSavedSourceRockLithoSecondary() => _lastSavedProspect.Reservoir.SourceRockLithoSecondary;

        private void SetSourceRockLithoSecondary(string input) => _sourceRockLithoSecInput.InputFieldTmp.text = input;

        #endregion

        #region SealLitho

        private string SealLitho => _sealLithoInput.InputFieldTmp.text;

        private string GetSavedSealLitho() => _lastSavedProspect.Reservoir.SealLitho;

        private void SetSealLitho(string input) => _sealLithoInput.InputFieldTmp.text = input;

        #endregion

        #region Probability

        /// <summary>
        /// Inclusive 0..1 range; NaN from an empty field fails because every comparison with NaN is
        /// false.
        /// </summary>
        private bool ValidateProbability(double value) => value >= 0 && value <= 1;

        /// <summary>
        /// Each probability reader re-parses its text on every access; none caches a value.
        /// </summary>
        private double Total => ParseInput(_probTotalInput.InputFieldTmp);

        private double GetSavedTotal() => _lastSavedProspect.Probability.TotalCase;

        /// <summary>
        /// NumProbabilityDecimals (2) is passed to FormatComma for all eight probability setters.
        /// </summary>
        private void SetTotal(double input) => _probTotalInput.InputFieldTmp.text = input.FormatComma(NumProbabilityDecimals);

        private double OilCase => ParseInput(_oilCaseInput.InputFieldTmp);

        private double GetSavedOilCase() => _lastSavedProspect.Probability.OilCase;

        private void SetOilCase(double input) => _oilCaseInput.InputFieldTmp.text = input.FormatComma(NumProbabilityDecimals);

        private double GasCase => ParseInput(_gasCaseInput.InputFieldTmp);

        private double GetSavedGasCase() => _lastSavedProspect.Probability.GasCase;

        private void SetGasCase(double input) => _gasCaseInput.InputFieldTmp.text = input.FormatComma(NumProbabilityDecimals);

        private double OilAndGasCase => ParseInput(_oilAndGasCaseInput.InputFieldTmp);

        private double GetSavedOilAndGasCase() => _lastSavedProspect.Probability.OilAndGasCase;

        private void SetOilAndGasCase(double input) => _oilAndGasCaseInput.InputFieldTmp.text = input.FormatComma(NumProbabilityDecimals);

        private double ReservoirP1 => ParseInput(_resP1Input.InputFieldTmp);

        private double GetSavedReservoirP1() => _lastSavedProspect.Probability.ReservoirP1;

        private void SetReservoirP1(double input) => _resP1Input.InputFieldTmp.text = input.FormatComma(NumProbabilityDecimals);

        private double TrapP2 => ParseInput(_trapP2Input.InputFieldTmp);

        private double GetSavedTrapP2() => _lastSavedProspect.Probability.TrapP2;

        private void SetTrapP2(double input) => _trapP2Input.InputFieldTmp.text = input.FormatComma(NumProbabilityDecimals);

        private double ChargeP3 => ParseInput(_chargeP3Input.InputFieldTmp);

        private double GetSavedChargeP3() => _lastSavedProspect.Probability.ChargeP3;

        private void SetChargeP3(double input) => _chargeP3Input.InputFieldTmp.text = input.FormatComma(NumProbabilityDecimals);

        private double RetentionP4 => ParseInput(_retentionP4Input.InputFieldTmp);

        private double GetSavedRetentionP4() => _lastSavedProspect.Probability.RetentionP4;

        private void SetRetentionP4(double input) => _retentionP4Input.InputFieldTmp.text = input.FormatComma(NumProbabilityDecimals);

        #endregion

        #region Source

        private string Source => _sourceInput.InputFieldTmp.text;

        private string GetSavedSource() => _lastSavedProspect.Source;

        private void SetSource(string input) => _sourceInput.InputFieldTmp.text = input;

        #endregion

        #region Evaluation

        private string Evaluation => _evaluationInput.InputFieldTmp.text;

        private string GetSavedEvaluation() => _lastSavedProspect.Evaluation;

        private void SetEvaluation(string input) => _evaluationInput.InputFieldTmp.text = input;

        #endregion

        #region Result

        private string Result => _resultInput.InputFieldTmp.text;

        private string GetSavedResult() => _lastSavedProspect.Result;

        private void SetResult(string input) => _resultInput.InputFieldTmp.text = input;

        #endregion

        #region MainRisk

        private string MainRisk => _mainRiskInput.InputFieldTmp.text;

        private string GetSavedMainRisk() => _lastSavedProspect.MainRisk;

        private void SetMainRisk(string input) => _mainRiskInput.InputFieldTmp.text = input;

        #endregion

        #region Play

        private string Play => _playInput.InputFieldTmp.text;

        private string GetSavedPlay() => _lastSavedProspect.Play;

        private void SetPlay(string input) => _playInput.InputFieldTmp.text = input;

        #endregion

        #region GeoxId

        private int GeoxId => ParseGeoxId();

        /// <summary>
        /// Blank or whitespace text yields DefaultNullIntValue; otherwise int.TryParse is used,
        /// whose out value is 0 on failure, so "12" gives 12 and "x12" gives 0.
        /// </summary>
        private int ParseGeoxId()
        {
            int res = NpdProspect.DefaultNullIntValue;
            if (!string.IsNullOrWhiteSpace(_geoxIdInput.InputFieldTmp.text))
            {
                int.TryParse(_geoxIdInput.InputFieldTmp.text, out res);
            }

            return res;
        }

        private int GetSavedGeoxId() => _lastSavedProspect.GeoxId;

        private void SetGeoxId(int input) => _geoxIdInput.InputFieldTmp.text = input.ToString();

        /// <summary>
        /// Accepts every value, so the Geox ID validator never flags an entry even though its
        /// message mentions IDs above zero.
        /// </summary>
        private bool ValidateGeoxId(int value)
            => true;
        

        #endregion

        #region RepId

        private string RepId => _repIdInput.InputFieldTmp.text;

        private string GetSavedRepId() => _lastSavedProspect.RepId;

        private void SetRepId(string input) => _repIdInput.InputFieldTmp.text = input;

        /// <summary>
        /// Accepts every string, including empty, despite the "can't be empty" message used with
        /// it.
        /// </summary>
        private bool ValidateRepId(string value)
            => true;
        #endregion

        #region BelongsToLicense

        private string BelongsToLicence => _belongsToLicenceInput.InputFieldTmp.text;

        private string GetSavedBelongsToLicence() => _lastSavedProspect.BelongsToLicence;

        private void SetBelongsToLicence(string input) => _belongsToLicenceInput.InputFieldTmp.text = input;

        #endregion

        #region LicenseReference

        /// <summary>
        /// The current value is whatever _licenceReferenceUi reports as selected, not text from
        /// _licenceReferenceInput.
        /// </summary>
        private ContentIdentifier LicenseReference => _licenceReferenceUi.ContentIdentifier;
        private ContentIdentifier GetSavedLicenseReference() => _lastSavedProspect.LicenceRef;
        /// <summary>
        /// Selects the identifier in the reference UI, passing null as the second argument.
        /// </summary>
        private void SetLicenseReference(ContentIdentifier input) => _licenceReferenceUi.SetSelected(input, null);

        /// <summary>
        /// Accepts every identifier, null included.
        /// </summary>
        public static bool ValidateLicenseReference(ContentIdentifier value)
            => true;

        /// <summary>
        /// Null-safe equality used as the license validator's comparer: two nulls match, one null
        /// does not, otherwise label, name, content type, data type and content ID must all agree.
        /// </summary>
        public static bool CompareContentIdentifiers(ContentIdentifier v1, ContentIdentifier v2)
        {
            if (v1 == null && v2 == null)
                return true;
            if (v1 == null || v2 == null)
                return false;
            if (v1.Label == v2.Label
                && v1.Name == v2.Name
                && v1.ContentType == v2.ContentType
                && v1.DataType == v2.DataType
                && v1.ContentId.Equals(v2.ContentId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Renders an identifier for the validator as "&lt;data type name&gt;: &lt;name&gt;", and
        /// null as an empty string.
        /// </summary>
        public static string ContentIdentifierToString(ContentIdentifier value)
        {
            if (value == null)
                return string.Empty;

            return $"{value.DataType.Name()}: {value.Name}";
        }

        #endregion

        #endregion

        #region Combined properties

        /// <summary>
        /// The constructor takes chrono-from, chrono-to, litho-from, litho-to, then primary and
        /// secondary source rock, then seal; keep this argument order in step with ReservoirInfo's
        /// parameters.
        /// </summary>
        private ReservoirInfo ReservoirInfo => new ReservoirInfo(
            ReservoirChronoFrom, ReservoirChronoTo, ReservoirLithoFrom, ReservoirLithoTo,
            SourceRockChronoPrimary, SourceRockChronoSecondary, SourceRockLithoPrimary,
            SourceRockLithoSecondary, SealChrono, SealLitho);

        /// <summary>
        /// A new Probability is built on each access from the eight parsed fields, so NaN entries
        /// pass straight into it.
        /// </summary>
        private Probability Probability => new Probability(
            Total, OilCase, GasCase, OilAndGasCase, ReservoirP1, TrapP2, ChargeP3, RetentionP4);

        /// <summary>
        /// Each access calls GetCurrent on the case input and returns a fresh value; GetCurrent and
        /// SwapCases rely on reading these at call time.
        /// </summary>
        private Case Case1 => _case1Input.GetCurrent();
        private Case Case2 => _case2Input.GetCurrent();
        private Case Case3 => _case3Input.GetCurrent();

        #endregion

        #region Init

        /// <summary>
        /// Wires every listener once; the order matters because the validation setup must see the
        /// case inputs already initialised, and the final template fetch enables export.
        /// </summary>
        public override void Init()
        {
            // The bridge found here is needed by ImportExcelFile and Reset; if none exists those
            // event subscriptions would fail.
            _bridge = FindObjectOfType<BrowserBridge>();

            var tabber = GetComponent<SelectableTabber>();
            tabber.InitTabbingInspectorAssigned(_scrollRect);

            _nameInput.InputFieldTmp.onValueChanged.AddListener(_ => InvokeInputChange());

            // Geox and REP availability are recomputed only on end of edit, not on each keystroke,
            // and the flags feed GetOptions.
            _geoxIdInput.InputFieldTmp.onEndEdit.AddListener(RefreshGeoxImportButtonActive);
            _repIdInput.InputFieldTmp.onEndEdit.AddListener(RefreshCanLaunchRep);


            // Type options come from the enum's names in value order, matching the index cast used
            // by Type and SetType.
            _typeInput.DropdownTmp.SetOptions(Enum.GetNames(typeof(ProspectType)));

            // Zero puts the vertical scroll position at the bottom of the scroll view.
            _scrollRect.verticalNormalizedPosition = 0;

            // Each case input is initialised before InitValidation calls its InitValidation, and
            // its edits and delete requests are routed to this modal.
            foreach (var input in CaseInputs)
            {
                input.Init();
                input.OnEdited += InvokeInputChange;
                input.OnDeleteCase += DeleteCase;
            }

            _casesContentContainer.gameObject.SetActive(true);

            // Tabs use zero-based indices, so the second tab button selects slot index 1.
            _case1TabButton.onClick.AddListener(() =>
            {
                SetCaseTabActive(0);
            });
            _case2TabButton.onClick.AddListener(() =>
            {
                SetCaseTabActive(1);
            });
            _case3TabButton.onClick.AddListener(() =>
            {
                SetCaseTabActive(2);
            });

            _addCaseButton.onClick.AddListener(AddCase);

            // The lambdas read Case1 to Case3 at click time, so each swap acts on the current
            // contents of the two slots.
            _swapCase1To2Button.onClick.AddListener(() => { SwapCases(Case1, Case2); });
            _swapCase2To1Button.onClick.AddListener(() => { SwapCases(Case2, Case1); });
            _swapCase2To3Button.onClick.AddListener(() => { SwapCases(Case2, Case3); });
            _swapCase3To2Button.onClick.AddListener(() => { SwapCases(Case3, Case2); });

            _saveButton.onClick.AddListener(Save);

            _prospectMan = DataManagerFactory.GetProspectManager();

            _inputFader.RaycastSettings = FadeableElement.RaycastSetting.MatchVisibility;
            _inputFader.HiddenAlpha = 0.5f;

            // Options are "2D", "3D", "Not set"; ParsePrettySeismicDbName depends on that order.
            _seismicDatabaseInput.DropdownTmp.SetOptions(GetPrettySeismicDbNames());

            _possibleLicenceContentIdentifiers.Clear();

            // On every open and close the first tab is shown, the case-change flag and save button
            // are reset, and any overwrite window is hidden.
            IsOpen.OnChanged += _ =>
            {
                SetCaseTabActive(0);

                _hasCaseChanges.Value = false;
                _saveButton.interactable = false;
                _overwritePolygonWindow.gameObject.SetActive(false);
            };

            // Inactive children are included so widgets on hidden case tabs are also themed and
            // cleared.
            _textTmp = transform.GetComponentsInChildren<TMP_Text>(true);
            _inputFields = transform.GetComponentsInChildren<TMP_InputField>(true);
            _dropdowns = transform.GetComponentsInChildren<TMP_Dropdown>(true);
            _searchDropdowns = transform.GetComponentsInChildren<SearchableDropdown>(true);
            _labeledElements = transform.GetComponentsInChildren<LabeledElement>(true);

            // The choice between validator-driven saving and plain change events comes from a
            // static switch on ApplicationAreaDataModal and is made once here.
            if (ApplicationAreaDataModal.UseFormValidationSystem)
            {
                InitValidation();
            }
            else
            {
                InitChangedEvents();
            }

            // All eight probability fields re-run the warning checks on every text change,
            // including changes made from code.
            foreach (var probabilityInput in new[]
                     {
                         _resP1Input, _trapP2Input, _chargeP3Input, _retentionP4Input,
                         _probTotalInput, _oilCaseInput, _gasCaseInput, _oilAndGasCaseInput
                     })
            {
                probabilityInput.InputFieldTmp.onValueChanged.AddListener(_ => ToggleProbabilityWarningImage());
            }

            // Sets the warning icons for the empty form before any data arrives.
            ToggleProbabilityWarningImage();

            _probabilityAutoSumButton.onClick.AddListener(AutoSumProbability);
            _probabilityWarningIcon.rectTransform.SetTooltip(
                TooltipState.PointToRectTransform(
                    "One of the probability values is higher than one, or the sum of the values is higher then one. Double check values.",
                    _probabilityWarningIcon.rectTransform, Core.Utils.Alignment.Top));
            _probabilityCaseWarningIcon.rectTransform.SetTooltip(
                TooltipState.PointToRectTransform(
                    "The sum of the cases should always be equal to 1. Double check values.",
                    _probabilityCaseWarningIcon.rectTransform, Core.Utils.Alignment.Top));

            // Loading state changes toggle the progress bar and the input fader.
            _isLoadingData.OnValueChanged += RefreshLoadingVisuals;

            // Starts the template lookup that enables the export option when a download URL comes
            // back.
            GetProspectProperties();
        }

        #region Validation

        /// <summary>
        /// Builds one validator per form field, each given the field's rect for indicators, the
        /// loading and has-data watchables, a rule, the saved-value getter, the current-value
        /// getter and the setter.
        /// </summary>
        private void InitValidation()
        {
            // One rule instance is shared by every required text field, with an empty default
            // value.
            var nonEmptyLimits = new ValidationData<string>("This can't be empty", string.Empty, RequiredNonEmptyText);

            _inputValidators.Add(new InputValidationElement<string>(_nameInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedProspectName,
                    () => ProspectName,
                    SetProspectName)
                .SubscribeInputField(_nameInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_blockInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedBlock,
                    () => Block,
                    SetBlock)
                .SubscribeInputField(_blockInput.InputFieldTmp));

            // Dropdown fields with no restriction use the always-valid rule with default equality.
            _inputValidators.Add(new InputValidationElement<ProspectType>(_typeInput.RectTr, _isLoadingData, _hasData,
                    ValidationData<ProspectType>.AlwaysValidWithDefaultCompare(),
                    GetSavedType,
                    () => Type,
                    SetType)
                .SubscribeDropdown(_typeInput.DropdownTmp));

            _inputValidators.Add(new InputValidationElement<string>(_repCompInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedReportedByCompany,
                    () => ReportedByCompany,
                    SetReportedByCompany)
                .SubscribeInputField(_repCompInput.InputFieldTmp));

            // The year rule's default text is the current year, formatted as a string.
            var assessmentYearLimits = new ValidationData<int>("Expecting a year", $"{System.DateTime.Today.Year}",
                ValidateAssessmentYear);
            _inputValidators.Add(new InputValidationElement<int>(_assYearInput.RectTr, _isLoadingData, _hasData,
                    assessmentYearLimits,
                    GetSavedAssessmentYear,
                    () => AssessmentYear,
                    SetAssessmentYear)
                .SubscribeInputField(_assYearInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_structuralElementInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedStructuralElement,
                    () => StructuralElement,
                    SetStructuralElement)
                .SubscribeInputField(_structuralElementInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_trapTypeInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedTrapType,
                    () => TrapType,
                    SetTrapType)
                .SubscribeInputField(_trapTypeInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<double>(_waterDepthInput.RectTr, _isLoadingData, _hasData,
                    ValidationData<double>.AlwaysValidWithDefaultCompare(),
                    GetSavedWaterDepth,
                    () => WaterDepth,
                    SetWaterDepth)
                .SubscribeInputField(_waterDepthInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<SeismicDatabase>(_seismicDatabaseInput.RectTr, _isLoadingData, _hasData,
                    ValidationData<SeismicDatabase>.AlwaysValidWithDefaultCompare(),
                    GetSavedSeismicDatabase,
                    () => SeismicDatabase,
                    SetSeismicDatabase)
                .SubscribeDropdown(_seismicDatabaseInput.DropdownTmp));

            _inputValidators.Add(new InputValidationElement<string>(_refDocInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedReferenceDocument,
                    () => ReferenceDocument,
                    SetReferenceDocument)
                .SubscribeInputField(_refDocInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_resChronoFromInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedReservoirChronoFrom,
                    () => ReservoirChronoFrom,
                    SetReservoirChronoFrom)
                .SubscribeInputField(_resChronoFromInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_resLithoFromInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedReservoirLithoFrom,
                    () => ReservoirLithoFrom,
                    SetReservoirLithoFrom)
                .SubscribeInputField(_resLithoFromInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_sourceRockChronoPriInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedSourceRockChronoPrimary,
                    () => SourceRockChronoPrimary,
                    SetSourceRockChronoPrimary)
                .SubscribeInputField(_sourceRockChronoPriInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_sourceRockLithoPriInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedSourceRockLithoPrimary,
                    () => SourceRockLithoPrimary,
                    SetSourceRockLithoPrimary)
                .SubscribeInputField(_sourceRockLithoPriInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_sealChronoInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedSealChrono,
                    () => SealChrono,
                    SetSealChrono)
                .SubscribeInputField(_sealChronoInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_resChronoToInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedReservoirChronoTo,
                    () => ReservoirChronoTo,
                    SetReservoirChronoTo)
                .SubscribeInputField(_resChronoToInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_resLithoToInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedReservoirLithoTo,
                    () => ReservoirLithoTo,
                    SetReservoirLithoTo)
                .SubscribeInputField(_resLithoToInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_sourceRockChronoSecInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedSourceRockChronoSecondary,
                    () => SourceRockChronoSecondary,
                    SetSourceRockChronoSecondary)
                .SubscribeInputField(_sourceRockChronoSecInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_sourceRockLithoSecInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedSourceRockLithoSecondary,
                    () => SourceRockLithoSecondary,
                    SetSourceRockLithoSecondary)
                .SubscribeInputField(_sourceRockLithoSecInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_sealLithoInput.RectTr, _isLoadingData, _hasData,
                    nonEmptyLimits,
                    GetSavedSealLitho,
                    () => SealLitho,
                    SetSealLitho)
                .SubscribeInputField(_sealLithoInput.InputFieldTmp));

            // Probability fields share the 0..1 rule; this overload is given no default value.
            var probabilityLimits = new ValidationData<double>("[ fraction ] (0.00 - 1.00)", ValidateProbability);

            _inputValidators.Add(new InputValidationElement<double>(_probTotalInput.RectTr, _isLoadingData, _hasData,
                    probabilityLimits,
                    GetSavedTotal,
                    () => Total,
                    SetTotal)
                .SubscribeInputField(_probTotalInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<double>(_oilCaseInput.RectTr, _isLoadingData, _hasData,
                    probabilityLimits,
                    GetSavedOilCase,
                    () => OilCase,
                    SetOilCase)
                .SubscribeInputField(_oilCaseInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<double>(_gasCaseInput.RectTr, _isLoadingData, _hasData,
                    probabilityLimits,
                    GetSavedGasCase,
                    () => GasCase,
                    SetGasCase)
                .SubscribeInputField(_gasCaseInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<double>(_oilAndGasCaseInput.RectTr, _isLoadingData, _hasData,
                    probabilityLimits,
                    GetSavedOilAndGasCase,
                    () => OilAndGasCase,
                    SetOilAndGasCase)
                .SubscribeInputField(_oilAndGasCaseInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<double>(_resP1Input.RectTr, _isLoadingData, _hasData,
                    probabilityLimits,
                    GetSavedReservoirP1,
                    () => ReservoirP1,
                    SetReservoirP1)
                .SubscribeInputField(_resP1Input.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<double>(_trapP2Input.RectTr, _isLoadingData, _hasData,
                    probabilityLimits,
                    GetSavedTrapP2,
                    () => TrapP2,
                    SetTrapP2)
                .SubscribeInputField(_trapP2Input.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<double>(_chargeP3Input.RectTr, _isLoadingData, _hasData,
                    probabilityLimits,
                    GetSavedChargeP3,
                    () => ChargeP3,
                    SetChargeP3)
                .SubscribeInputField(_chargeP3Input.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<double>(_retentionP4Input.RectTr, _isLoadingData, _hasData,
                    probabilityLimits,
                    GetSavedRetentionP4,
                    () => RetentionP4,
                    SetRetentionP4)
                .SubscribeInputField(_retentionP4Input.InputFieldTmp));

            // The bonus text fields accept anything and only report changes against the saved
            // value.
            _inputValidators.Add(new InputValidationElement<string>(_sourceInput.RectTr, _isLoadingData, _hasData,
                    ValidationData<string>.AlwaysValidWithDefaultCompare(),
                    GetSavedSource,
                    () => Source,
                    SetSource)
                .SubscribeInputField(_sourceInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_evaluationInput.RectTr, _isLoadingData, _hasData,
                    ValidationData<string>.AlwaysValidWithDefaultCompare(),
                    GetSavedEvaluation,
                    () => Evaluation,
                    SetEvaluation)
                .SubscribeInputField(_evaluationInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_resultInput.RectTr, _isLoadingData, _hasData,
                    ValidationData<string>.AlwaysValidWithDefaultCompare(),
                    GetSavedResult,
                    () => Result,
                    SetResult)
                .SubscribeInputField(_resultInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_mainRiskInput.RectTr, _isLoadingData, _hasData,
                    ValidationData<string>.AlwaysValidWithDefaultCompare(),
                    GetSavedMainRisk,
                    () => MainRisk,
                    SetMainRisk)
                .SubscribeInputField(_mainRiskInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_playInput.RectTr, _isLoadingData, _hasData,
                    ValidationData<string>.AlwaysValidWithDefaultCompare(),
                    GetSavedPlay,
                    () => Play,
                    SetPlay)
                .SubscribeInputField(_playInput.InputFieldTmp));

            var intLimits = new ValidationData<int>("Expecting an Id, larger than zero", ValidateGeoxId);
            _inputValidators.Add(new InputValidationElement<int>(_geoxIdInput.RectTr, _isLoadingData, _hasData,
                    intLimits,
                    GetSavedGeoxId, () => GeoxId, SetGeoxId)
                .SubscribeInputField(_geoxIdInput.InputFieldTmp));

            var repIdLimits = new ValidationData<string>("This can't be empty", ValidateRepId);
            _inputValidators.Add(new InputValidationElement<string>(_repIdInput.RectTr, _isLoadingData, _hasData,
                    repIdLimits,
                    GetSavedRepId, () => RepId, SetRepId)
                .SubscribeInputField(_repIdInput.InputFieldTmp));

            _inputValidators.Add(new InputValidationElement<string>(_belongsToLicenceInput.RectTr, _isLoadingData, _hasData,
                    ValidationData<string>.AlwaysValidWithDefaultCompare(),
                    GetSavedBelongsToLicence,
                    () => BelongsToLicence,
                    SetBelongsToLicence)
                .SubscribeInputField(_belongsToLicenceInput.InputFieldTmp));

            // License references need the custom comparer, since identifiers are compared field by
            // field, and the custom renderer, so values show as readable text.
            var licenseReferenceLimits = new ValidationData<ContentIdentifier>("Expects a license reference", string.Empty, ValidateLicenseReference,CompareContentIdentifiers){ValueToString = ContentIdentifierToString};
            var inputValidEl = new InputValidationElement<ContentIdentifier>(_licenceReferenceInput.RectTr, _isLoadingData, _hasData,
                licenseReferenceLimits,
                GetSavedLicenseReference,
                () => LicenseReference,
                SetLicenseReference);
            // This validator is not bound to an input field; it refreshes when the selection UI
            // reports a new reference.
            _licenceReferenceUi.OnReferenceChanged += inputValidEl.RefreshIndicators;
            _inputValidators.Add(inputValidEl);

            // The case inputs append their own validators to the same list, so these calls must
            // come before the loop that subscribes RefreshCanSave.
            _case1Input.InitValidation(_inputValidators,_isLoadingData);
            _case2Input.InitValidation(_inputValidators,_isLoadingData);
            _case3Input.InitValidation(_inputValidators,_isLoadingData);

            // Any validator's unsaved-change flag flipping re-evaluates the save button.
            foreach (var x in _inputValidators)
            {
                x.HasUnsavedChanged.OnValueChanged += RefreshCanSave;
            }

            // When loading ends, indicators are refreshed on the next frame so they compare
            // against the newly written baseline.
            _isLoadingData.OnFalse += DirtyInputValidators;
            _hasCaseChanges.OnValueChanged += RefreshCanSave;
        }
        #endregion

        /// <summary>
        /// Without validators, every cached input field, dropdown and searchable dropdown raises
        /// the change hook, and RefreshCanSave then enables the save button unconditionally.
        /// </summary>
        private void InitChangedEvents()
        {
            foreach (var inputField in _inputFields)
            {
                inputField.onValueChanged.AddListener(_ => InvokeInputChange());
            }

            foreach (var dropdown in _dropdowns)
            {
                dropdown.onValueChanged.AddListener(_ => InvokeInputChange());
            }

            foreach (var dropdown in _searchDropdowns)
            {
                dropdown.OnValueChanged += _ => InvokeInputChange();
            }

            _onAnyInputChange += RefreshCanSave;
        }

        /// <summary>
        /// Applies the style to every cached widget and to the fixed buttons, icons and case
        /// inputs.
        /// </summary>
        public override void SetTheme(IUiStyle style)
        {
            _nameInput.SetTheme(style);
            
            _bonusInputBg.color = style.UiLight;

            _scrollRect.StyleScrollRect(style);
            _scrollRect.scrollSensitivity = 10;

            _saveButton.StyleSelectable(style);
            _savingLoadingBar.StyleProgressBarSubtile(style);

            _tabsBorder.color = style.Button;
            _probabilityWarningIcon.sprite = style.UiIcons.Warning;
            _probabilityWarningIcon.color = style.UiRed;
            _probabilityCaseWarningIcon.sprite = style.UiIcons.Warning;
            _probabilityCaseWarningIcon.color = style.UiRed;
            // The auto-sum button's icon is its first child's Image.
            _probabilityAutoSumButton.transform.GetChild(0).GetComponent<Image>().color = style.UiBlue;

            foreach (var caseInput in CaseInputs)
            {
                caseInput.SetTheme(style);
            }

            foreach (var caseButton in CaseInputsTabButtons)
            {
                caseButton.StyleSelectable(style);
                caseButton.GetComponent<Image>().sprite = _tabSprite;
                // The first child of each tab is the active-tab indicator toggled by
                // SetCaseTabActive; it is tinted at half alpha.
                caseButton.transform.GetChild(0).GetComponent<Image>().color =
                    style.UiActivePrimary.Alpha(0.5f);
            }
            
            foreach (var btn in new[] { _swapCase1To2Button, _swapCase2To1Button, _swapCase2To3Button, _swapCase3To2Button })
            {
                btn.StyleButton(style, SelectableStyle.Icon);
            }

            _addCaseButton.StyleSelectable(style);
            _addCaseButton.GetComponent<Image>().sprite = _tabSprite;
            _addCaseButton.transform.GetChild(0).GetComponent<Image>().color = style.UiActivePrimary;
            
            foreach (var text in _textTmp)
            {
                // StyleText is bracketed by reading and restoring alpha, so texts keep their
                // current transparency after theming.
                var alpha = text.alpha;
                text.StyleText();
                text.SetAlpha(alpha);
            }

            foreach (var inputField in _inputFields)
            {
                inputField.StyleInputField(style);
            }

            foreach (var dropdown in _dropdowns)
            {
                dropdown.StyleDropdown(style);
            }

            foreach (var element in _labeledElements)
            {
                element.SetTheme(style);
            }

            _messageText.StyleText();
            _loadingBar.StyleProgressBarSubtile(style);

            _licenceReferenceUi.SetTheme(style);
        }

        /// <summary>
        /// Geox import is offered only when editing is allowed and the ID text is neither empty nor
        /// the text form of DefaultNullIntValue.
        /// </summary>
        private void RefreshGeoxImportButtonActive(string geoxId)
        {
            bool GetCanGeox()
            {
                var canImport =
                    !geoxId.IsNullOrEmpty() &&
                    !geoxId.Equals(NpdProspect.DefaultNullIntValue.ToString()) &&
                    _allowEditing;
                
                return canImport;
            }
            
            _canImportGeox = GetCanGeox();
        }
        
        /// <summary>
        /// REP launch is offered only when editing is allowed and the REP ID text is not empty.
        /// </summary>
        private void RefreshCanLaunchRep(string repId)
        {
            bool GetLaunchRep()
            {
                return !repId.IsNullOrEmpty() && _allowEditing;
            }

            _canLaunchRep = GetLaunchRep();
        }

        /// <summary>
        /// Resolves the template download URL in two requests; export stays disabled unless both
        /// succeed and the URL DTO deserialises.
        /// </summary>
        private void GetProspectProperties()
        {
            SetCanExport(false);
            SessionManager.Instance.WebClient.GetAllContentOfType("NodApaProperties",
                (request, res) =>
                {
                    if (res.IsNonNullAndSuccess())
                    {
                        var model = JsonConvert.DeserializeObject<GetMultipleContentModel>(res.DataAsText);
                        if (model != null)
                        {
                            // Only the first returned content item is used as the template's
                            // content ID.
                            var id = Guid.Parse(model.result[0].id);
                            var fileName = "discovery-and-prospect-data.xlsx";
                            // The 10 passed here and in ExportExcelFile is handed to the web
                            // client unchanged.
                            SessionManager.Instance.WebClient.GetDownloadUrl(id, fileName, 10,
                                (request2, res2) =>
                                {
                                    if (res2.IsNonNullAndSuccess())
                                    {
                                        var urldto = JsonConvert.DeserializeObject<GetDownloadUrlModel>(res2.DataAsText);
                                        if (urldto != null)
                                        {
                                            SetCanExport(true);
                                            _excelTemplateUrl = urldto.result;
                                        }
                                    }
                                    else
                                    {
                                        // A failed URL request is only logged; export remains
                                        // disabled.
                                        Debug.LogError(res2.FormatMessage());
                                    }
                                });
                        }
                    }
                });
        }

        #endregion

        #region Functions


        /// <summary>
        /// Recomputes both warning icons from the current field text.
        /// </summary>
        private void ToggleProbabilityWarningImage()
        {
            // The four factors are checked one by one for the 0..1 range as well as through their
            // product.
            var caseResources = new double[]
            {
                ReservoirP1, TrapP2, ChargeP3, RetentionP4,
            };
            // For example, 0.8 * 0.5 * 0.6 * 0.9 = 0.216. Any NaN factor makes the product NaN,
            // which the check below treats as a warning.
            var productOfCaseResources = ReservoirP1 * TrapP2 * ChargeP3 * RetentionP4;

            // For example P1 = 1.2 shows the warning even if the product were in range, because
            // the per-factor check fails.
            if ((productOfCaseResources) > 1 || productOfCaseResources < 0 ||
                double.IsNaN(productOfCaseResources) ||
                caseResources.Any(x => (x > 1 || x < 0)))
            {
                _probabilityWarningIcon.gameObject.SetActive(true);
            }
            else
            {
                _probabilityWarningIcon.gameObject.SetActive(false);
            }

            // The three case values must sum to 1 within 0.05; for example 0.5 + 0.3 + 0.1 = 0.9
            // is off by 0.1 and shows the warning, and an empty field gives NaN, which also shows
            // it.
            if ((System.Math.Abs(OilCase + OilAndGasCase + GasCase - 1)) > 0.05 ||
                double.IsNaN(OilCase + GasCase + OilAndGasCase))
            {
                _probabilityCaseWarningIcon.gameObject.SetActive(true);
            }
            else
            {
                _probabilityCaseWarningIcon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Fills the total field with the product of the four factor fields.
        /// </summary>
        private void AutoSumProbability()
        {
            // Any empty or unparsable factor leaves the total field untouched.
            if (double.IsNaN(ReservoirP1) ||
                double.IsNaN(TrapP2) ||
                double.IsNaN(ChargeP3) ||
                double.IsNaN(RetentionP4))
            {
                return;
            }

            // A product, so a total of 0 results if any factor is 0.
            var sum = ReservoirP1 * TrapP2 * ChargeP3 * RetentionP4;
            // Written with the installed culture, the same one ParseInput reads with. For
            // example, 0.8 * 0.5 * 0.6 * 0.9 is written as 0.216 with that culture's separator.
            _probTotalInput.InputFieldTmp.text = sum.ToString(Utils.FormattingExtensions.InstalledCultureFormat);
        }

        /// <summary>
        /// Empties the form before a new record is written; the flag keeps these writes from
        /// counting as user edits.
        /// </summary>
        private void ClearAllInput()
        {
            _isInitializingProspect = true;
            // The content ID is reset here and set again by SetCurrent from the loaded record.
            _currentProspectId = Guid.Empty;

            foreach (var input in _inputFields)
            {
                input.text = "";
            }

            // Index 0 means the first type name and, via ParsePrettySeismicDbName, the 2D seismic
            // database.
            foreach (var input in _dropdowns)
            {
                input.value = 0;
            }

            foreach (var input in CaseInputs)
            {
                input.ClearAllInput();
            }

            _isInitializingProspect = false;
        }

        /// <summary>
        /// Builds the record to save or export from the form, the stored IDs and geometry, and the
        /// map object's P10 and P90 shapes.
        /// </summary>
        private INpdProspect GetCurrent()
        {
            // Case 1 is read once into a local; each read of Case1 to Case3 builds a new case
            // object.
            var case1 = Case1;
            
            var res = new NpdProspectCases(
                ProspectName, _currentProspectObjectId, _currentProspectId, Type, _currentProspectGeo
            )
            {
                Block = Block,
                ReportedByCompany = ReportedByCompany,
                AssessmentYear = AssessmentYear,
                ReferenceDocument = ReferenceDocument,
                StructuralElement = StructuralElement,
                TypeOfTrap = TrapType,
                WaterDepthMeterMsl = WaterDepth,
                SeismicDatabase = SeismicDatabase,
                Reservoir = ReservoirInfo,
                Probability = Probability
            };

            // Case 1 is added in every path; cases 2 and 3 are added only when their slot carries
            // a matching case number.
            res.AddCase(case1, 1);

            // Slot 2 counts as active only as TwoOfTwo or TwoOfThree, so an unused slot (OneOfOne)
            // is left out.
            if (Case2.CaseNumber == Case.ProspectCaseNumber.TwoOfTwo ||
                Case2.CaseNumber == Case.ProspectCaseNumber.TwoOfThree)
                res.AddCase(Case2, 2);

            if (Case3.CaseNumber == Case.ProspectCaseNumber.ThreeOfThree)
                res.AddCase(Case3, 3);

            res.Source = Source;
            res.Evaluation = Evaluation;
            res.Result = Result;
            res.MainRisk = MainRisk;
            res.Play = Play;
            res.BelongsToLicence = BelongsToLicence;
            res.LicenceRef = LicenseReference;
            res.GeoxId = GeoxId;
            res.RepId = RepId;
            // P10 and P90 polygons come from the map object rather than the form, so ImportShape's
            // changes to them are saved here.
            res.P10Polygon = _currentProspect.P10Geo == null ? null : LatLonPolygon.ToMultiPolygon(_currentProspect.P10Geo);
            res.P90Polygon = _currentProspect.P90Geo == null ? null : LatLonPolygon.ToMultiPolygon(_currentProspect.P90Geo);
           
            return res;
        }

        /// <summary>
        /// Computes whether the save button should be enabled.
        /// </summary>
        private void RefreshCanSave()
        {
            bool CanSave()
            {
                // View-only mode never allows saving.
                if (!_allowEditing)
                    return false;
                
                // When the window is closed, we should not allow for saving
                if (!IsOpen || _isLoadingData)
                    return false;

                // A case added, deleted or swapped is enough to allow saving even when every field
                // validator is unchanged.
                if (_hasCaseChanges)
                    return true;

                if (_inputValidators.HasAny(v => v.HasUnsavedChanged))
                    return true;

                return false;
            }

            // Without the validation system the button is simply enabled, which is what
            // InitChangedEvents relies on after each edit.
            _saveButton.interactable =
                !ApplicationAreaDataModal.UseFormValidationSystem || CanSave();
        }

        /// <summary>
        /// Saves the form through the prospect manager; on success it redraws the feature and makes
        /// the saved record the new baseline.
        /// </summary>
        private void Save()
        {
            _savingLoadingBar.gameObject.SetActive(true);
            _saveButton.interactable = false;
            // Cleared without notifying listeners so this reset does not re-run RefreshCanSave
            // mid-save.
            _hasCaseChanges.SetWithoutNotify(false);

            try
            {
                // Building the record inside the try means a failure while reading the form is
                // logged and the button state re-evaluated.
                var prospect = GetCurrent();

                _prospectMan.UpdateProspect(_currentProspectId, prospect,
                    (feature, success) =>
                    {
                        _savingLoadingBar.gameObject.SetActive(false);
                        if (success)
                        {
                            // The drawing data is built from the same record that was sent, so the
                            // map shows what was saved.
                            var drawing = _prospectMan.GetDrawingData(prospect);
                            var dataSource = GetDataSource();
                            var subLayer = GetLayer();

                            // Listeners on the map object are told its data changed before the
                            // features are redrawn.
                            _currentProspect?.NotifyDataChange();

                            // The feature is redrawn in the data source and sublayer that own this
                            // prospect's content ID.
                            Singleton<ContentManager>.Instance
                                .RefreshAndDrawFeatures(new[] { drawing },
                                    dataSource, subLayer);

                            SetNotesText($"Saved at: {DateTime.Now.ToShortTimeString()}");


                            // The sent record becomes the baseline, then SetInput rewrites the
                            // form from it and the indicators refresh on the next frame.
                            _lastSavedProspect = prospect;
                            _hasData.Value = true;
                            SetInput(prospect);
                            DirtyInputValidators();

                            OnProspectDataSaved?.Invoke();
                        }
                        else
                        {
                            SetNotesText($"Failed saving. \nPlease contact support");
                        }

                        // Re-evaluated on both outcomes; after success the validators see no
                        // differences, so the button is normally disabled again.
                        RefreshCanSave();
                    });
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed creating {nameof(NpdProspect)}. {e}");
                RefreshCanSave();
            }
        }

        /// <summary>
        /// Looks up the editable sublayer that owns the current content ID, used for redrawing
        /// after save.
        /// </summary>
        private IEditableSublayer GetLayer()
        {
            var subLayer = Singleton<ContentManager>.Instance.ContentFactory
                .GetSubLayerForContentId(_currentProspectId);
            return subLayer;
        }

        /// <summary>
        /// Looks up the editable data source that owns the current content ID, used for redrawing
        /// after save.
        /// </summary>
        private IEditableDataSource GetDataSource()
        {
            var dataSource = Singleton<ContentManager>.Instance.ContentFactory
                .GetDataSourceForContentId(_currentProspectId);
            return dataSource;
        }

        #region Imports / Exports

        /// <summary>
        /// Resets the file counters and listens to the bridge's file events before starting the
        /// platform import, so a bridge that reports several files is counted until Reset
        /// unsubscribes.
        /// </summary>
        private void ImportExcelFile()
        {
            _numberOfFilesLoaded = 0;
            _numberOfFilesToLoad = 0;
            _bridge.OnGotNumberOfFiles += SetNumberOfFiles;
            _bridge.OnFileImported += ParseAndSetExcel;
            // The platform import also calls back with a file path, which goes through
            // ParseAndSetProspectData.
            PlatformSpecificCodeSwitcher.ImportExcelFile(ParseAndSetProspectData);
        }

        /// <summary>
        /// Runs four dependent requests in a chain: find the template content, get its download
        /// URL, download the template bytes, then build a file name and export the current form
        /// into the template.
        /// </summary>
        private void ExportExcelFile()
        {
            SessionManager.Instance.WebClient.GetAllContentOfType("NodApaProperties",
                (request, res) =>
                {
                    if (res.IsNonNullAndSuccess())
                    {
                        var model = JsonConvert.DeserializeObject<GetMultipleContentModel>(res.DataAsText);
                        if (model != null)
                        {
                            // As in GetProspectProperties, only the first returned content item is
                            // used.
                            var id = Guid.Parse(model.result[0].id);
                            var fileName = "discovery-and-prospect-data.xlsx";

                            SessionManager.Instance.WebClient.GetDownloadUrl(id, fileName, 10,
                                (request2, res2) =>
                                {
                                    if (res2.IsNonNullAndSuccess())
                                    {
                                        var urldto = JsonConvert.DeserializeObject<GetDownloadUrlModel>(res2.DataAsText);
                                        if (urldto != null)
                                        {
                                            _excelTemplateUrl = urldto.result;
                                            if (!string.IsNullOrEmpty(_excelTemplateUrl))
                                            {
                                                // The URL is downloaded fresh on every export; the
                                                // cached URL from Init is overwritten first.
                                                SessionManager.Instance.WebClient.GetContentFromUrl(_excelTemplateUrl,
                                                    (_, res3) =>
                                                    {
                                                        if (res3.IsSuccess)
                                                        {
                                                            // The file name is resolved asynchronously because
                                                            // it may need an application ID lookup.
                                                            BuildFileName(
                                                                exportFileName =>
                                                                {
                                                                    // The downloaded bytes are wrapped in a memory
                                                                    // stream used as the workbook template.
                                                                    Stream templateStream =
                                                                        new MemoryStream(res3.Data);

                                                                    // GetCurrent is read at this moment, so unsaved
                                                                    // edits in the form are exported.
                                                                    _prospectMan.ExportToExcel(templateStream, exportFileName, GetCurrent(),
                                                                        (success, pathOrMessage) =>
                                                                        {
                                                                            if (success)
                                                                            {
                                                                                // On success the callback's string is a file path;
                                                                                // its folder is offered through the popup's
                                                                                // open-folder action.
                                                                                string? directoryPath =
                                                                                    Path.GetDirectoryName(
                                                                                        pathOrMessage);
                                                                                if (directoryPath != null)
                                                                                {
                                                                                    UiManager.Instance.Canvases.MainCanvas.PopupNotification
                                                                                        .SetMessage(
                                                                                            "File saved successfully",
                                                                                            MainCanvasUtility.ActionType
                                                                                                .OpenFolder, () =>
                                                                                            {
                                                                                                // Opens the folder through the shell's "open" verb,
                                                                                                // with shell execution enabled.
                                                                                                Process.Start(
                                                                                                    new ProcessStartInfo
                                                                                                    {
                                                                                                        FileName =
                                                                                                            directoryPath,
                                                                                                        UseShellExecute =
                                                                                                            true,
                                                                                                        Verb = "open"
                                                                                                    });
                                                                                            });
                                                                                    // If the path has no directory part, no popup is
                                                                                    // shown.
                                                                                    return;
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                UiManager.Instance.Canvases.MainCanvas.PopupNotification
                                                                                    .SetMessage(
                                                                                        $"Save file failed: {pathOrMessage}",
                                                                                        MainCanvasUtility.ActionType
                                                                                            .None);
                                                                            }
                                                                        });
                                                                });
                                                        }
                                                        else
                                                        {
                                                            // Each failure step shows the same template-download
                                                            // message and logs it.
                                                            Debug.LogError($"{nameof(ProspectDataModal)}: Save file failed: Unable to download template file.");
                                                            UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Save file failed: Unable to download template file.",
                                                                MainCanvasUtility.ActionType.None);
                                                        }
                                                    });
                                            }
                                            else
                                            {
                                                Debug.LogError($"{nameof(ProspectDataModal)}: Save file failed: Unable to download template file.");
                                                UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Save file failed: Unable to download template file.",
                                                    MainCanvasUtility.ActionType.None);
                                            }
                                        }
                                        else
                                        {
                                            Debug.LogError($"{nameof(ProspectDataModal)}: Save file failed: Unable to download template file.");
                                            UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Save file failed: Unable to download template file.",
                                                MainCanvasUtility.ActionType.None);
                                        }
                                    }
                                    else
                                    {
                                        Debug.LogError($"{nameof(ProspectDataModal)}: Save file failed: Unable to download template file.");
                                        UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Save file failed: Unable to download template file.",
                                            MainCanvasUtility.ActionType.None);
                                    }
                                });
                        }
                    }
                });
        }

        /// <summary>
        /// Produces the export file name: the cleaned prospect name plus a fixed suffix, prefixed
        /// with an application ID when the license reference is an ApplicationArea and the search
        /// returns one.
        /// </summary>
        private void BuildFileName(Action<string> onGotFileName)
        {
            var baseFileName = $"{CleanedName(ProspectName)}_discovery-and-prospect-data";
            // Without a license reference the callback runs at once.
            if (LicenseReference == null)
            {
                onGotFileName?.Invoke(baseFileName);
                return;
            }

            // Only ApplicationArea references trigger the lookup; other content types use the base
            // name directly.
            if (LicenseReference.ContentType == "ApplicationArea")
            {
                // Searches for the raw record of that content type (the type name with "Raw"
                // appended) that references the selected content ID.
                var queryParameterDtos = new QueryParameterDto[]
                {
                    new QueryParameterDto("AND", "ContentType", "=", LicenseReference.ContentType + "Raw"),
                    new QueryParameterDto("AND", "ReferenceContentId", "=", LicenseReference.ContentId),
                };
                // Only the ApplicationId property is requested from the search.
                var searchfilter = new SearchFilterDto(new List<string>() { "ApplicationId" },
                    queryParameterDtos);
                SessionManager.Instance.WebClient.Search(searchfilter,
                    (_, res) =>
                    {
                        if (res.IsNonNullAndSuccess())
                        {
                            var model = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText);

                            var styleDtos =
                                JsonConvert.DeserializeObject<List<JObject>>(model.result.ToString());
                            // Only the first result is read; for example an application ID "A1"
                            // and prospect "North" give "A1_North_discovery-and-prospect-data".
                            if (styleDtos != null && styleDtos.Any() && styleDtos.First().ContainsKey("ApplicationId"))
                            {
                                var applicationId = styleDtos.First()["ApplicationId"].ToString();
                                if (applicationId != null)
                                {
                                    onGotFileName?.Invoke($"{applicationId}_{baseFileName}");
                                    return;
                                }
                            }
                            
                            onGotFileName?.Invoke(baseFileName);
                            return;
                        }

                        // A failed search still produces a name, without the prefix.
                        onGotFileName?.Invoke(baseFileName);
                    });
                return;
            }

            onGotFileName?.Invoke(baseFileName);
        }

        /// <summary>
        /// Removes nine characters from the name; for example "A/B:C?" becomes "ABC". Other
        /// characters, such as a backslash, are kept.
        /// </summary>
        private string CleanedName(string fileName)
        {
            var res = fileName;
            res = ReplaceSymbolIfExists(res, "/");
            res = ReplaceSymbolIfExists(res, "?");
            res = ReplaceSymbolIfExists(res, "*");
            res = ReplaceSymbolIfExists(res, "<");
            res = ReplaceSymbolIfExists(res, ">");
            res = ReplaceSymbolIfExists(res, "[");
            res = ReplaceSymbolIfExists(res, "]");
            res = ReplaceSymbolIfExists(res, ":");
            res = ReplaceSymbolIfExists(res, "|");
            return res;
        }

        /// <summary>
        /// Removes every occurrence of the symbol; a name without it is returned as is.
        /// </summary>
        private string ReplaceSymbolIfExists(string name, string symbol)
        {
            if (!name.Contains(symbol))
            {
                return name;
            }

            return name.Replace(symbol, "");
        }

        /// <summary>
        /// Fills form fields from the Geox service for the entered Geox ID; only keys present and
        /// non-null in the response overwrite fields, and case-level values go to case 1 only.
        /// </summary>
        private void TryFetchFromGeox()
        {
            var geoxIdString = _geoxIdInput.InputFieldTmp.text;

            // Returns early for "-999", "0" or text that is not an integer.
            if (geoxIdString.Equals("-999") || geoxIdString.Equals("0") || !int.TryParse(geoxIdString, out int geoxId))
                return;

            // Nothing happens and no message is shown if no Geox token is returned.
            SessionManager.Instance.AdAuthManager.GetTokenForGeox(geoxToken =>
            {
                if (!string.IsNullOrEmpty(geoxToken))
                {
                    SessionManager.Instance.WebClient.TryFetchProspectDataFromGeox(geoxToken, geoxId,
                        (_, res) =>
                        {
                            if (res.IsNonNullAndSuccess())
                            {
                                // The response wraps its payload as a string, which is
                                // deserialised again into a key-to-value dictionary.
                                var model = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText);

                                var dict =
                                    JsonConvert.DeserializeObject<Dictionary<string, object>>(model.result.ToString());

                                if (dict != null)
                                {
                                    string importedProspectName = "";
                                    string modifiedDate = "";

                                    if (dict.TryGetValue("Block", out var block) && (block != null))
                                    {
                                        var value = block.ToString();
                                        _blockInput.InputFieldTmp.text = value;
                                    }

                                    if (dict.TryGetValue("ProspectType", out var type) && (type != null))
                                    {
                                        // Text values are mapped to enums through parsing
                                        // extensions, then cast to the dropdown index.
                                        var value = type.ToString().ParseProspectType();
                                        _typeInput.DropdownTmp.value = (int)value;
                                    }

                                    if (dict.TryGetValue("Case", out var @case) && (@case != null))
                                    {
                                        var value = @case.ToString().ParseHcCase();
                                        _case1Input.SetHcCase(value);
                                    }

                                    if (dict.TryGetValue("ReportedByCompany", out var reportedByCompany) &&
                                        (reportedByCompany != null))
                                    {
                                        var value = reportedByCompany.ToString();
                                        _repCompInput.InputFieldTmp.text = value;
                                    }
                                    if (dict.TryGetValue("ReferenceDocument", out var referenceDocument) &&
                                        (referenceDocument != null))
                                    {
                                        var value = referenceDocument.ToString();
                                        _refDocInput.InputFieldTmp.text = value;
                                    }
                                    if (dict.TryGetValue("AssessmentYear", out var assessmentYear) &&
                                        (assessmentYear != null))
                                    {
                                        // The year is written only if it parses as an integer.
                                        if (int.TryParse(assessmentYear.ToString(), out var value))
                                            _assYearInput.InputFieldTmp.text = value.ToString();
                                    }

                                    if (dict.TryGetValue("StructuralElement", out var structuralElement) &&
                                        (structuralElement != null))
                                    {
                                        var value = structuralElement.ToString();
                                        _structuralElementInput.InputFieldTmp.text = value;
                                    }

                                    if (dict.TryGetValue("TypeOfTrap", out var typeOfTrap) &&
                                        (typeOfTrap != null))
                                    {
                                        var value = typeOfTrap.ToString();
                                        _trapTypeInput.InputFieldTmp.text = value;
                                    }

                                    if (dict.TryGetValue("WaterDepthMeterMsl", out var waterDepthMeterMsl) &&
                                        (waterDepthMeterMsl != null))
                                    {
                                        // Water depth is copied as raw text and later read back
                                        // through ParseInput with the installed culture.
                                        var value = waterDepthMeterMsl.ToString();
                                        _waterDepthInput.InputFieldTmp.text = value;
                                    }

                                    if (dict.TryGetValue("SeismicDatabase", out var seismicDatabase) &&
                                        (seismicDatabase != null))
                                    {
                                        // The seismic value is cast straight to a dropdown index,
                                        // like SetSeismicDatabase.
                                        var value = seismicDatabase.ToString().ParseSeismicDb();
                                        _seismicDatabaseInput.DropdownTmp.value = (int)value;
                                    }

                                    if (dict.TryGetValue("InPlaceResources", out var inPlaceResources) &&
                                        (inPlaceResources != null))
                                    {
                                        // Nested objects arrive as values whose text form is
                                        // parsed again as JSON into the shared model types.
                                        var value =
                                            JsonConvert.DeserializeObject<Shared.Models.NOD.Prospect.Resources>(inPlaceResources.ToString());
                                        _case1Input.SetInPlaceResources(value);
                                    }

                                    if (dict.TryGetValue("RecoverableResources", out var recoverableResources) &&
                                        (recoverableResources != null))
                                    {
                                        var value = JsonConvert.DeserializeObject<Shared.Models.NOD.Prospect.Resources>(
                                            recoverableResources.ToString());
                                        _case1Input.SetRecoverableResources(value);
                                    }

                                    if (dict.TryGetValue("Reservoir", out var reservoir) && (reservoir != null))
                                    {
                                        var value =
                                            JsonConvert.DeserializeObject<ReservoirInfo>(reservoir.ToString());
                                        // Null-checking is on, so reservoir members missing from
                                        // the response keep their current field values.
                                        SetReservoir(value, true);
                                    }

                                    if (dict.TryGetValue("Probability", out var probability) && (probability != null))
                                    {
                                        var value = JsonConvert.DeserializeObject<Probability>(probability.ToString());
                                        // Probabilities are all overwritten, and the warning icons
                                        // are refreshed.
                                        SetProbability(value);
                                    }

                                    if (dict.TryGetValue("Parameters", out var parameters) && (parameters != null))
                                    {
                                        var value =
                                            JsonConvert.DeserializeObject<ProspectParameters>(parameters.ToString());
                                        _case1Input.SetProspectParameters(value);
                                    }

                                    if (dict.TryGetValue("TemperatureTopRes", out var temperatureTopRes) &&
                                        (temperatureTopRes != null))
                                    {
                                        // Temperature and pressure are set only when their text
                                        // parses as a double.
                                        if (double.TryParse(temperatureTopRes.ToString(), out var value))
                                            _case1Input.SetTemperatureTopRes(value);
                                    }

                                    if (dict.TryGetValue("PressureTopRes", out var pressureTopRes) &&
                                        (pressureTopRes != null))
                                    {
                                        if (double.TryParse(pressureTopRes.ToString(), out var value))
                                            _case1Input.SetPressureTopRes(value);
                                    }

                                    if (dict.TryGetValue("Play", out var play) && (play != null))
                                    {
                                        var value = play.ToString();
                                        _playInput.InputFieldTmp.text = value;
                                    }

                                    if (dict.TryGetValue("BelongsToLicence", out var belongsToLicence) &&
                                        (belongsToLicence != null))
                                    {
                                        var value = belongsToLicence.ToString();
                                        _belongsToLicenceInput.InputFieldTmp.text = value;
                                    }

                                    // Name and modified date are only shown in the note; the
                                    // prospect name field is not changed.
                                    if (dict.TryGetValue("Name", out var dictName) && (dictName != null))
                                    {
                                        importedProspectName = dictName.ToString();
                                    }

                                    if (dict.TryGetValue("ModifiedDate", out var modDate) && (modDate != null))
                                    {
                                        modifiedDate = modDate.ToString();
                                    }
                                    
                                    SetNotesText($"Successfully imported data from Geox.\nSegment name: {importedProspectName}.\nLast updated: {modifiedDate}.");

                                    // Forces the change hook even if _pauseChange was left set, so
                                    // the imported values count as edits.
                                    InvokeInputChange(resetPause: true);
                                }
                            }
                            else
                            {
                                SetNotesText("Failed to get Geox data for the given Geox ID.");
                            }
                        });

                    return;
                }
            });
        }

        /// <summary>
        /// Launches the REP executable with the current content ID and REP ID, asking the user to
        /// locate it once when the stored or default path does not exist.
        /// </summary>
        private void LaunchRep()
        {
            string repExecutablePath =
                PlayerPrefs.GetString(RepExecutableKey, DefaultRepPath); // Use default path if not set

            if (!File.Exists(repExecutablePath))
            {
                // If the path is invalid, prompt the user to select the executable
                PlatformSpecificCodeSwitcher.ImportDocumentGeneric((success, selectedPath) =>
                {
                    // The picked file is accepted only when its path ends in "rep5.exe", compared
                    // case-insensitively, and is stored in PlayerPrefs for later launches.
                    if (success && !string.IsNullOrEmpty(selectedPath) &&
                        selectedPath.EndsWith("rep5.exe", StringComparison.OrdinalIgnoreCase))
                    {
                        // Save the selected executable path
                        PlayerPrefs.SetString(RepExecutableKey, selectedPath);
                        PlayerPrefs.Save();

                        // Launch the newly selected program with arguments
                        CommandLauncher.LaunchExecutable(selectedPath, _currentProspectId,
                            RepId);
                        return;
                    }

                    // A cancelled or wrong selection only logs a warning, and nothing is launched.
                    Debug.LogWarning("Executable selection canceled or invalid file selected.");
                }, "exe");

                return;
            }

            // Launch the previously saved executable
            CommandLauncher.LaunchExecutable(repExecutablePath, _currentProspectId,
                RepId);
        }

        /// <summary>
        /// On button press on the Import Polygon button, triggers the import logic.
        /// </summary>
        public void ImportShape()
        {
            // Lets the user pick a polygon file, parses it, and opens the overwrite window to
            // replace either the base shape or a P10 or P90 shape.
            PlatformSpecificCodeSwitcher.ImportPolygon(
                (canceled, path) =>
                {
                    if (!canceled)
                    {
                        // The extension is lowercased so ".SHP" and ".GeoJSON" are handled; any
                        // other extension leaves validity null and ends the import.
                        var ext = System.IO.Path.GetExtension(path).ToLower();

                        //Need to check the file extension to know what parser to use
                        FileImportValidity validity = null;

                        switch (ext)
                        {
                            case ".shp":
                                validity = new ShapeParser().CheckValidity(path);
                                break;
                            case ".geojson":
                            case ".json":
                                validity = new JsonParser().CheckValidity(path);
                                break;
                        }


                        if (validity != null && validity.IsValid)
                        {
                            // The existing feature is wrapped in a collection so the window can
                            // show current and imported shapes side by side.
                            var existingFeature = _currentProspect.Feature;
                            var featureCollection = new FeatureCollection(new List<Feature>()
                            {
                                existingFeature,
                            });
                            // The conversion is built from the file's coordinate system text and
                            // used both for parsing and by the window.
                            var existingConversion =
                                ConversionInfo.TryParseFromWktString(validity
                                    .CoordinateSystemWKT);

                            FeatureCollection overwriteCollection = null;

                            switch (ext)
                            {
                                case ".geojson":
                                case ".json":
                                    overwriteCollection = new JsonParser().ParseFile(path,
                                        validity.NeedCoordinateConversion, existingConversion);
                                    break;

                                case ".shp":
                                    overwriteCollection = new ShapeParser().ParseFile(path,
                                        validity.NeedCoordinateConversion, existingConversion);
                                    break;
                            }

                            // The window is shown before SetData receives both collections and the
                            // confirm callback.
                            _overwritePolygonWindow.gameObject.SetActive(true);
                            _overwritePolygonWindow.SetData("Do you want to replace the current polygon with the " +
                                                            "imported one?", featureCollection,
                                overwriteCollection, _currentProspect, existingConversion, path,
                                () =>
                                {
                                    var selectedIGeoObject = _overwritePolygonWindow.SelectedIGeometryObject;
                                    
                                    // Base replaces the main geometry; any other selected type
                                    // updates P10 or P90 and makes those extra shapes visible.
                                    if (_overwritePolygonWindow.SelectedPolygonType == Prospect.PolygonType.Base)
                                    {
                                        _currentProspect.UpdateGeometry(selectedIGeoObject);
                                    }
                                    else
                                    {
                                        _currentProspect.AdditionalGeoAreVisible.Value = true;
                                        _currentProspect.UpdateP10P90Geometry(LatLonPolygon.FromGeometry(selectedIGeoObject),
                                            _overwritePolygonWindow.SelectedPolygonType);
                                    }

                                    // The modal closes after applying the geometry; the map labels
                                    // are then re-enabled and the camera focuses the prospect.
                                    Close();
                                                                        
                                    // Re-apply all labels and focus the prospect
                                    MapObjectLabelManager.SetOverrideLabelsOn(true);
                                    CameraManager.Instance.FocusMapObject(_currentProspect);
                                });
                        }
                    }
                });
        }

        /// <summary>
        /// Entry point for a file path supplied from outside the import dialog; with one expected
        /// file, ParseAndSetExcel calls Reset after parsing it.
        /// </summary>
        public void DeeplinkParseAndSetProspectData(bool canceled, string filePath)
        {
            _numberOfFilesToLoad = 1;
            ParseAndSetProspectData(canceled, filePath);
        }

        /// <summary>
        /// Reads the file at the given path and passes its bytes on; cancellation does nothing.
        /// </summary>
        private void ParseAndSetProspectData(bool canceled, string filePath)
        {
            if (canceled)
            {
                return;
            }

            try
            {
                var file = File.ReadAllBytes(filePath);

                var fileName = Path.GetFileName(filePath);
                ParseAndSetExcel(file, fileName);
            }
            catch (IOException e)
            {
                // An IO failure such as a locked file shows a warning and is logged; other
                // exceptions are not caught here.
                string msg = "Error importing the file, make sure the file isn't open.";
                UiManager.Instance.Modals.GetModal<WarningModal>().SetWarning(msg);
                Debug.LogError($"Excel import Failed: {e.Message}");
            }
        }

        /// <summary>
        /// Bridge callback giving how many files the current import delivers.
        /// </summary>
        private void SetNumberOfFiles(int number)
        {
            _numberOfFilesToLoad = number;
        }

        /// <summary>
        /// Parses one workbook into the form and counts it toward _numberOfFilesToLoad.
        /// </summary>
        private void ParseAndSetExcel(byte[] file, string fileName)
        {
            // Counted before parsing, so a failed file still moves the import toward Reset.
            _numberOfFilesLoaded++;

            var parser = new ProspectExcelIoFlexReader();
            var prospect = parser.ImportProspect(file);
            if (prospect != null)
            {
                // The workbook's record is given the current form's values for fields it does not
                // carry: bonus fields, license reference, Geox and REP IDs.
                prospect.Source = Source;
                prospect.Evaluation = Evaluation;
                prospect.Result = Result;
                prospect.MainRisk = MainRisk;
                prospect.Play = Play;
                prospect.BelongsToLicence = BelongsToLicence;
                prospect.LicenceRef = LicenseReference;
                prospect.GeoxId = GeoxId;
                prospect.RepId = RepId;
                
                // Each case's nearest infrastructure is kept from the matching case input; slots
                // with no case in the workbook are cleared.
                prospect.Case1.NearestRelevantInfrastructure = _case1Input.NearestRelevantInfrastructure;
                prospect.Case1.NearestRelevantInfraKm = _case1Input.NearestRelevantInfraKm;

                if (prospect.Case2 != null)
                {
                    prospect.Case2.NearestRelevantInfrastructure = _case2Input.NearestRelevantInfrastructure;
                    prospect.Case2.NearestRelevantInfraKm = _case2Input.NearestRelevantInfraKm;
                }
                else
                {
                    _case2Input.ClearAllInput();
                }

                if (prospect.Case3 != null)
                {
                    prospect.Case3.NearestRelevantInfrastructure = _case3Input.NearestRelevantInfrastructure;
                    prospect.Case3.NearestRelevantInfraKm = _case3Input.NearestRelevantInfraKm;
                }
                else
                {
                    _case3Input.ClearAllInput();
                }
                
                // SetInput also makes the imported record the saved baseline, then the change hook
                // runs with the pause reset.
                SetInput(prospect);
                InvokeInputChange(resetPause: true);
            }
            else
            {
                UiManager.Instance.Modals.GetModal<WarningModal>().SetWarning($"File import failed.");
                // A failed parse clears the has-data flag for the validators.
                _hasData.Value = false;
            }

            // For example, with two files reported, Reset runs after the second file and the
            // bridge handlers are removed.
            if (_numberOfFilesLoaded == _numberOfFilesToLoad)
            {
                Reset();
            }
        }
        
        /// <summary>
        /// Case state machine. One case is OneOfOne in case 1. Adding a second makes case 1
        /// OneOfTwo and case 2 TwoOfTwo. Adding a third makes cases 1 and 2
        /// OneOfThree and TwoOfThree, and case 3 ThreeOfThree. Once case 3 is
        /// active, nothing more can be added.
        /// </summary>
        private void AddCase()
        {
            // With case 3 already active nothing can be added.
            if (Case3.CaseNumber == Case.ProspectCaseNumber.ThreeOfThree)
            {
                return;
            }

            // Slot 2 still OneOfOne means only one case exists, so the second case is added there.
            if (Case2.CaseNumber == Case.ProspectCaseNumber.OneOfOne)
            {
                _case1Input.SetProspectCase(Case.ProspectCaseNumber.OneOfTwo);
                Case case2 = new Case(Case.ProspectCaseNumber.TwoOfTwo);
                
                // Enables the target tab and the swap buttons into that slot before the new case
                // is written and shown.
                SetButtonCanvasGroupInteractable(2, true);
                
                _case2Input.SetInput(case2, _allowEditing);
                SetCaseTabActive(1);
            }
            else
            {
                // Otherwise two cases exist, so the three-case numbering is applied and slot 3
                // receives the new case.
                _case1Input.SetProspectCase(Case.ProspectCaseNumber.OneOfThree);
                _case2Input.SetProspectCase(Case.ProspectCaseNumber.TwoOfThree);
                Case case3 = new Case(Case.ProspectCaseNumber.ThreeOfThree);
                
                SetButtonCanvasGroupInteractable(3, true);
                
                _case3Input.SetInput(case3, _allowEditing);
                SetCaseTabActive(2);
            }

            // Marks a case change and updates the add button, which hides once slot 3 is filled.
            _hasCaseChanges.Value = true;
            RefreshAddCaseButton();
        }

        /// <summary>
        /// Removing case 2 while case 3 exists moves case 3 into slot 2. This keeps the active
        /// cases contiguous, because GetCurrent reads slot 3 only when its number is ThreeOfThree.
        /// Removing case 3 restores the two-case numbering.
        /// </summary>
        private void DeleteCase(int caseNr)
        {
            // Case numbers are one-based here, unlike the tab indices.
            if (caseNr == 2)
            {
                if (Case3.CaseNumber == Case.ProspectCaseNumber.ThreeOfThree)
                {
                    _case1Input.SetProspectCase(Case.ProspectCaseNumber.OneOfTwo);
                    // Case 3 is copied into slot 2 before slot 3 is cleared; reversing these steps
                    // would copy an empty case.
                    _case2Input.SetInput(Case3, _allowEditing);
                    _case2Input.SetProspectCase(Case.ProspectCaseNumber.TwoOfTwo);
                    _case3Input.ClearAllInput();
                    
                    SetButtonCanvasGroupInteractable(3, false);
                    
                    SetCaseTabActive(1);
                }
                else
                {
                    // With only two cases, deleting case 2 returns case 1 to OneOfOne and shows
                    // the first tab.
                    _case1Input.SetProspectCase(Case.ProspectCaseNumber.OneOfOne);
                    _case2Input.ClearAllInput();
                    
                    SetButtonCanvasGroupInteractable(2, false);
                    
                    SetCaseTabActive(0);
                }
            }
            else if (caseNr == 3)
            {
                // Deleting case 3 keeps slot 2's contents and restores the two-case numbers.
                _case1Input.SetProspectCase(Case.ProspectCaseNumber.OneOfTwo);
                _case2Input.SetProspectCase(Case.ProspectCaseNumber.TwoOfTwo);
                _case3Input.ClearAllInput();
                
                SetButtonCanvasGroupInteractable(3, false);
                
                SetCaseTabActive(1);
            }

            // Each deletion counts as a case change and may show the add button again.
            _hasCaseChanges.Value = true;
            RefreshAddCaseButton();
        }

        /// <summary>
        /// Enables or disables the swap buttons that move a case into this slot and fades the
        /// slot's tab to half alpha instead of hiding it.
        /// </summary>
        private void SetButtonCanvasGroupInteractable(int caseNo, bool interactable)
        {
            Button ownerButton = null;
            switch (caseNo)
            {
                case 1:
                    ownerButton = _case1TabButton;
                    _swapCase2To1Button.interactable = interactable;
                    break;
                case 2:
                    ownerButton = _case2TabButton;
                    _swapCase1To2Button.interactable = interactable;
                    _swapCase3To2Button.interactable = interactable;
                    break;
                case 3:
                    ownerButton = _case3TabButton;
                    _swapCase2To3Button.interactable = interactable;
                    break;
                default:
                    // Only slot numbers 1 to 3 are valid; anything else throws.
                    throw new ArgumentOutOfRangeException($"Trying to refer to a case no {caseNo}");
            }

            // The tab gets a FadeableElement through EnsureComponent, set to half alpha when
            // hidden.
            var feTab = ownerButton.EnsureComponent<FadeableElement>();
            feTab.HiddenAlpha = 0.5f;
            feTab.SetVisible(interactable);
        }

        /// <summary>
        /// Exchanges only the case numbers, then writes each case into the slot its new number maps
        /// to. Example: swapping a TwoOfTwo case 2 with a ThreeOfThree case 3 puts the former case 2
        /// into slot 3 and the former case 3 into slot 2. This marks the cases as changed, not the
        /// validators.
        /// </summary>
        private void SwapCases(Case caseA, Case caseB)
        {
            // The passed cases are fresh snapshots, so changing their numbers has no effect on the
            // inputs until SetInput writes them back.
            var fromCaseA = caseA.CaseNumber;
            var fromCaseB = caseB.CaseNumber;

            caseA.CaseNumber = fromCaseB;
            caseB.CaseNumber = fromCaseA;

            // Not running the generic fields update, as the set inputs will set those fields anyway
            var caseANumber = caseA.CaseNumber;
            var caseBNumber = caseB.CaseNumber;
            // Each case goes to the slot its new number maps to; the one-of-one number matches no
            // branch and is not written.
            if (caseANumber == Case.ProspectCaseNumber.OneOfTwo || caseANumber == Case.ProspectCaseNumber.OneOfThree)
            {
                _case1Input.SetInput(caseA, _allowEditing);
            }
            else if (caseANumber == Case.ProspectCaseNumber.TwoOfTwo || caseANumber == Case.ProspectCaseNumber.TwoOfThree)
            {
                _case2Input.SetInput(caseA, _allowEditing);
            }
            else if (caseANumber == Case.ProspectCaseNumber.ThreeOfThree)
            {
                _case3Input.SetInput(caseA, _allowEditing);
            }

            if (caseBNumber == Case.ProspectCaseNumber.OneOfTwo || caseBNumber == Case.ProspectCaseNumber.OneOfThree)
            {
                _case1Input.SetInput(caseB, _allowEditing);
            }
            else if (caseBNumber == Case.ProspectCaseNumber.TwoOfTwo || caseBNumber == Case.ProspectCaseNumber.TwoOfThree)
            {
                _case2Input.SetInput(caseB, _allowEditing);
            }
            else if (caseBNumber == Case.ProspectCaseNumber.ThreeOfThree)
            {
                _case3Input.SetInput(caseB, _allowEditing);
            }

            // Swaps change only the case flag; the validators are not refreshed here.
            _hasCaseChanges.Value = true;
        }

        #endregion

        #region Visibility Functions

        /// <summary>
        /// The add button stays visible while case 2 or case 3 is still OneOfOne (unset).
        /// </summary>
        private void RefreshAddCaseButton()
        {
            // OneOfOne in slot 2 or 3 means that slot is unused, so another case can still be
            // added.
            if (Case2.CaseNumber == Case.ProspectCaseNumber.OneOfOne || Case3.CaseNumber == Case.ProspectCaseNumber.OneOfOne)
            {
                _addCaseButton.gameObject.SetActive(true);
                return;
            }

            _addCaseButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows only the case input at the given zero-based index and toggles each tab's first
        /// child as the active marker.
        /// </summary>
        private void SetCaseTabActive(int caseIndex)
        {
            for (int i = 0; i < CaseInputs.Length; i++)
            {
                var isActive = i == caseIndex;
                var input = CaseInputs[i];
                input.gameObject.SetActive(isActive);
                CaseInputsTabButtons[i].RectTr().GetChild(0).gameObject.SetActive(isActive);
            }
        }

        /// <summary>
        /// Ends a multi-file import: clears both counters and removes the bridge handlers added by
        /// ImportExcelFile.
        /// </summary>
        private void Reset()
        {
            _numberOfFilesToLoad = 0;
            _numberOfFilesLoaded = 0;
            _bridge.OnFileImported -= ParseAndSetExcel;
            _bridge.OnGotNumberOfFiles -= SetNumberOfFiles;
        }

        #endregion

        #region Set/Get Funcs

        /// <summary>
        /// Opens the modal for a map object and starts the cloud load; the form is filled in the
        /// load callback, and view-only mode is applied to the widgets right away.
        /// </summary>
        public void OpenAndSetCurrent(MapObject prospect, bool allowEditing)
        {
            // The baseline is dropped so no previous prospect's values are compared during
            // loading.
            _lastSavedProspect = null;
            _hasData.Value = false;
            
            // A map object that is not a Prospect leaves _currentProspect null.
            _currentProspect = prospect as Prospect;
            _allowEditing = allowEditing;

            SetHeader(prospect.Name);
            // The callback ignores records whose content ID differs from the requested one and
            // only logs them.
            _prospectMan.GetNpdProspectRawFromCloud(prospect.ContentId,
                (prospectRaw, success) =>
                {
                    _errorLoadingData = !success;
                    var hasValidId = prospect.ContentId.Equals(prospectRaw.ContentId);

                    if (success)
                    {
                        if (hasValidId)
                        {
                            // SetCurrent further checks that the modal is open and still showing
                            // this prospect.
                            SetCurrent(prospectRaw);
                            OnProspectDataLoaded?.Invoke();
                        }
                        else
                        {
                            Debug.LogError(
                                $"Id for loaded {nameof(INpdProspect)} doesn't match. Requested Id: {prospect.ContentId}, {nameof(INpdProspect)}.{nameof(INpdProspect.ContentId)}: {prospectRaw.ContentId}");
                        }

                        // A successful load clears the note text, even when the ID check failed.
                        SetNotesText(string.Empty);
                    }
                    else
                    {
                        SetNotesText($"Failed loading prospect data for: {_currentProspect.Name}");
                        _hasData.Value = false;
                    }

                    // Loading ends on every callback, which triggers the indicator refresh and the
                    // loading visuals.
                    _isLoadingData.Value = false;
                });

            // The save button is hidden entirely in view-only mode, not just disabled.
            _saveButton.gameObject.SetActive(allowEditing);
            _inputCanvasGroup.interactable = allowEditing;
            
            _nameInput.InputFieldTmp.interactable = allowEditing;
            _inputCanvasGroup.blocksRaycasts = allowEditing;

            // The swap buttons are hidden in view-only mode, while the tabs remain usable.
            _swapCase1To2Button.gameObject.SetActive(allowEditing);
            _swapCase2To1Button.gameObject.SetActive(allowEditing);
            _swapCase2To3Button.gameObject.SetActive(allowEditing);
            _swapCase3To2Button.gameObject.SetActive(allowEditing);

            SetNotesText($"Loading prospect:\n{prospect.Name}");
            // The modal opens here, raising IsOpen.OnChanged, which resets tabs and the save
            // button; loading is flagged afterwards.
            MainCanvas.ModalsContainer.Open<ProspectDataModal>();
            _isLoadingData.Value = true;
        }

        /// <summary>
        /// Writes a loaded record into the form, provided the modal is open and the record belongs
        /// to the current map object.
        /// </summary>
        private void SetCurrent(INpdProspect prospect)
        {
            if (!IsOpen)
                return;

            if (_currentProspect.ContentId != prospect.ContentId)
            {
                return;
            }

            // The form is emptied first so optional fields left blank in the record do not keep
            // older text.
            ClearAllInput();

            _currentProspectObjectId = prospect.ObjectId;
            _currentProspectId = prospect.ContentId;
            _currentProspectGeo = prospect.GetMultiPolygon();
            // The record's P10 and P90 polygons are stored on the map object, which GetCurrent
            // later reads back.
            _currentProspect.P10Geo = prospect.P10Polygon == null
                ? null
                : LatLonPolygon.FromGeometry(prospect.P10Polygon);
            _currentProspect.P90Geo = prospect.P90Polygon == null
                ? null
                : LatLonPolygon.FromGeometry(prospect.P90Polygon);

            // The license and infrastructure choices are fetched, possibly asynchronously, before
            // the record is written.
            GetPossibleLicenceRefValues();
            GetPossibleInfrastructureRefValues();

            // Not using try-finally here, because we don't really want the error to reach Unity in any case.
            SetInput(prospect);
        }

        /// <summary>
        /// Writes a record into every field and case slot, then makes it the saved baseline; the
        /// flag suppresses change events meanwhile.
        /// </summary>
        private void SetInput(INpdProspect prospect)
        {
            _isInitializingProspect = true;

            _nameInput.InputFieldTmp.text = prospect.Name;
            
            // Getting null/default values from backend, so reset these values to "No data"
            _nodPlay.text = "No data";
            _nodApproved.text = "No data";
            _nodNewPlay.text = "No data";
            _nodOutsidePlay.text = "No data";

            // Required fields are written unconditionally, even when the record holds null or
            // default values.
            SetBlock(prospect.Block);
            SetType(prospect.ProspectType);
            SetAssessmentYear(prospect.AssessmentYear);
            SetReportedByCompany(prospect.ReportedByCompany);
            SetStructuralElement(prospect.StructuralElement);
            SetTrapType(prospect.TypeOfTrap);
            SetWaterDepth(prospect.WaterDepthMeterMsl);
            SetSeismicDatabase(prospect.SeismicDatabase);
            SetReferenceDocument(prospect.ReferenceDocument);

            // Case 1 is written for every record; slots 2 and 3 are filled or disabled depending
            // on whether the record has those cases.
            _case1Input.SetInput(prospect.Case1, _allowEditing);

            if (prospect.Case2 != null)
            {
                SetButtonCanvasGroupInteractable(2, true);
                
                _case2Input.SetInput(prospect.Case2, _allowEditing);
                // In view-only mode the tabs ignore the parent canvas group, which is
                // non-interactable, so users can still switch between cases.
                if (!_allowEditing)
                {
                    _case1TabButton.interactable = true;
                    var cgCase1 = _case1TabButton.GetComponent<CanvasGroup>();
                    cgCase1.ignoreParentGroups = true;
                    cgCase1.interactable = true;

                    _case2TabButton.interactable = true;
                    var cgCase2 = _case2TabButton.GetComponent<CanvasGroup>();

                    cgCase2.ignoreParentGroups = true;
                    cgCase2.interactable = true;
                }
            }
            else
            {
                // Without a second case the slot is disabled and its input hidden.
                SetButtonCanvasGroupInteractable(2, false);
                _case2Input.gameObject.SetActive(false);
            }

            if (prospect.Case3 != null)
            {
                SetButtonCanvasGroupInteractable(3, true);
                
                _case3Input.SetInput(prospect.Case3, _allowEditing);

                if (!_allowEditing)
                {
                    _case3TabButton.interactable = true;
                    var cgCase3 = _case3TabButton.GetComponent<CanvasGroup>();
                    cgCase3.ignoreParentGroups = true;
                    cgCase3.interactable = true;
                }
            }
            else
            {
                SetButtonCanvasGroupInteractable(3, false);
                _case3Input.gameObject.SetActive(false);
            }

            // The add button is refreshed once the slots hold their numbered cases.
            RefreshAddCaseButton();

            // Reservoir and probability blocks are skipped when null, so their fields keep
            // whatever they held.
            if (prospect.Reservoir != null)
            {
                SetReservoir(prospect.Reservoir, false);
            }

            if (prospect.Probability != null)
            {
                SetProbability(prospect.Probability);
            }

            // Optional text fields are written only when non-empty; after ClearAllInput they stay
            // blank, but on save or import they keep their current text.
            if (!string.IsNullOrEmpty(prospect.Source))
            {
                SetSource(prospect.Source);
            }

            if (!string.IsNullOrEmpty(prospect.Evaluation))
            {
                SetEvaluation(prospect.Evaluation);
            }

            if (!string.IsNullOrEmpty(prospect.Result))
            {
                SetResult(prospect.Result);
            }

            if (!string.IsNullOrEmpty(prospect.MainRisk))
            {
                SetMainRisk(prospect.MainRisk);
            }

            if (!string.IsNullOrEmpty(prospect.Play))
            {
                SetPlay(prospect.Play);
            }
            
            if (!string.IsNullOrEmpty(prospect.BelongsToLicence))
            {
                SetBelongsToLicence(prospect.BelongsToLicence);
            }

            // The Geox and REP flags are recomputed directly because setting text from code does
            // not raise onEndEdit.
            RefreshGeoxImportButtonActive(prospect.GeoxId.ToString());
            SetGeoxId(prospect.GeoxId);
            
            
            RefreshCanLaunchRep(prospect.RepId);
            if (!string.IsNullOrEmpty(prospect.RepId))
            {
                SetRepId(prospect.RepId);
            }

            // The license reference is set even when null, which clears the selection.
            SetLicenseReference(prospect.LicenceRef);
            // The written record becomes the baseline and the has-data flag lets validators
            // compare against it.
            _lastSavedProspect = prospect;
            _hasData.Value = true;
            _isInitializingProspect = false;
        }

        /// <summary>
        /// Writes all eight probability values, then refreshes both warning icons.
        /// </summary>
        private void SetProbability(Probability probability)
        {
            SetTotal(probability.TotalCase);
            SetOilCase(probability.OilCase);
            SetGasCase(probability.GasCase);
            SetOilAndGasCase(probability.OilAndGasCase);
            SetReservoirP1(probability.ReservoirP1);
            SetTrapP2(probability.TrapP2);
            SetChargeP3(probability.ChargeP3);
            SetRetentionP4(probability.RetentionP4);

            ToggleProbabilityWarningImage();
        }

        /// <summary>
        /// With nullCheck off every member is written, null included; with it on, null members keep
        /// the existing field text, as Geox import needs.
        /// </summary>
        private void SetReservoir(ReservoirInfo reservoir, bool nullCheck)
        {
            if (!nullCheck || reservoir.ReservoirChronoFrom != null)
            {
                SetReservoirChronoFrom(reservoir.ReservoirChronoFrom);
            }

            if (!nullCheck || reservoir.ReservoirChronoTo != null)
            {
                SetReservoirChronoTo(reservoir.ReservoirChronoTo);
            }

            if (!nullCheck || reservoir.ReservoirLithoFrom != null)
            {
                SetReservoirLithoFrom(reservoir.ReservoirLithoFrom);
            }

            if (!nullCheck || reservoir.ReservoirLithoTo != null)
            {
                SetReservoirLithoTo(reservoir.ReservoirLithoTo);
            }

            if (!nullCheck || reservoir.SourceRockChronoPrimary != null)
            {
                SetSourceRockChronoPrimary(reservoir.SourceRockChronoPrimary);
            }

            if (!nullCheck || reservoir.SourceRockChronoSecondary != null)
            {
                SetSourceRockChronoSecondary(reservoir.SourceRockChronoSecondary);
            }

            if (!nullCheck || reservoir.SourceRockLithoPrimary != null)
            {
                SetSourceRockLithoPrimary(reservoir.SourceRockLithoPrimary);
            }

            if (!nullCheck || reservoir.SourceRockLithoSecondary != null)
            {
                SetSourceRockLithoSecondary(reservoir.SourceRockLithoSecondary);
            }

            if (!nullCheck || reservoir.SealChrono != null)
            {
                SetSealChrono(reservoir.SealChrono);
            }

            if (!nullCheck || reservoir.SealLitho != null)
            {
                SetSealLitho(reservoir.SealLitho);
            }
        }

        /// <summary>
        /// Option labels for the seismic dropdown, in the index order ParsePrettySeismicDbName
        /// expects.
        /// </summary>
        private string[] GetPrettySeismicDbNames()
        {
            return new[] { "2D", "3D", "Not set" };
        }

        /// <summary>
        /// Maps dropdown indices to enum values. Index 0 is 2D and index 1 is 3D. Any other index,
        /// including "Not set", maps to NotSet.
        /// </summary>
        private SeismicDatabase ParsePrettySeismicDbName(int value) =>
            value switch
            {
                0 => SeismicDatabase.TwoDimensional,
                1 => SeismicDatabase.ThreeDimensional,
                _ => SeismicDatabase.NotSet
            };

        /// <summary>
        /// Fills the license choices from license map objects already loaded, or otherwise from a
        /// remote query of license items.
        /// </summary>
        private void GetPossibleLicenceRefValues()
        {
            // A missing or empty local content set falls through to the remote request below.
            Singleton<ContentManager>.Instance.TryGetDataTypeContent(DataType.Licence, out var content);
            if (content != null && content.HasMapObjects)
            {
                _possibleLicenceContentIdentifiers.Clear();
                _possibleLicenceContentIdentifiers.AddRange(content.MapObjects.Select(x =>
                    new ContentIdentifier(x.Name, x.Name, x.ContentType, x.DataType, x.ContentId)));

                // The pause flag stops the UI's initial selection from counting as a user edit.
                _pauseChange = true;
                // During a load the baseline is still null here, so no selection is made; SetInput
                // applies the record's reference afterwards.
                _licenceReferenceUi.Init(_possibleLicenceContentIdentifiers.ToArray(), _lastSavedProspect?.LicenceRef);
                _pauseChange = false;
                return;
            }
            
            // Only content ID, content type and name are requested for each item.
            var req = new List<string>()
            {
                "properties.ContentId",
                "properties.ContentType",
                "properties.Name",
            };
            
            SessionManager.Instance.WebClient.GetAllCosmosItemsOfDataType(DataType.Licence, req,
                (_, res) =>
                {
                    if (res.IsNonNullAndSuccess())
                    {
                        // The response wraps a string of JSON, which is parsed again into an array
                        // of objects.
                        var dtos = JsonConvert.DeserializeObject<JObject[]>(
                            JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText).result.ToString());

                        _possibleLicenceContentIdentifiers.Clear();
                        
                        foreach (var dto in dtos)
                        {
                            var name = dto["Name"]!.ToString();
                            var contentId = Guid.Parse(dto["ContentId"]!.ToString());
                            var contentType = dto["ContentType"]!.ToString();
                            // Items with an empty name are skipped; the rest become license
                            // identifiers with the name as both label and name.
                            if (!string.IsNullOrEmpty(name))
                            {
                                var contentIdentifier = new ContentIdentifier(name, name, contentType, DataType.Licence,
                                    contentId);
                                _possibleLicenceContentIdentifiers.Add(contentIdentifier);
                            }
                        }

                        // This late initialisation selects the saved reference from the baseline
                        // present at response time.
                        _licenceReferenceUi.Init(_possibleLicenceContentIdentifiers.ToArray(), _lastSavedProspect.LicenceRef);
                    }
                });
        }

        /// <summary>
        /// Builds the nearest-infrastructure choices from loaded map objects or, failing that, from
        /// a remote query, and gives the same list to all three case inputs.
        /// </summary>
        private void GetPossibleInfrastructureRefValues()
        {
            Singleton<ContentManager>.Instance.TryGetDataTypeContent(DataType.Behindpoint, out var content);
            if (content != null && content.HasMapObjects)
            {
                // Local objects are mapped with the name as both label and name, keeping their own
                // content type and data type.
                var possibleContentValues = content.MapObjects.Select(x =>
                    new ContentIdentifier(x.Name, x.Name, x.ContentType, x.DataType, x.ContentId)).ToList();

                foreach (var prospectCaseInput in CaseInputs)
                {
                    prospectCaseInput.SetNearestRelevantInfrastructureOptions(possibleContentValues);
                }

                return;
            }
            
            var req = new List<string>()
            {
                "properties.ContentId",
                "properties.ContentType",
                "properties.Name",
            };
            
            SessionManager.Instance.WebClient.GetAllCosmosItemsOfDataType(DataType.Behindpoint, req,
                (_, res) =>
                {
                    if (res.IsNonNullAndSuccess())
                    {
                        var dtos = JsonConvert.DeserializeObject<JObject[]>(
                            JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText).result.ToString());

                        var possibleContentValues = new List<ContentIdentifier>();
                        
                        foreach (var dto in dtos)
                        {
                            var name = dto["Name"]!.ToString();
                            var contentId = Guid.Parse(dto["ContentId"]!.ToString());
                            var contentType = dto["ContentType"]!.ToString();
                            if (!string.IsNullOrEmpty(name))
                            {
                                var contentIdentifier = new ContentIdentifier(name, name, contentType, DataType.Behindpoint,
                                    contentId);
                                possibleContentValues.Add(contentIdentifier);
                            }
                        }

                        // The list is built once and handed to every case input.
                        foreach (var prospectCaseInput in CaseInputs)
                        {
                            prospectCaseInput.SetNearestRelevantInfrastructureOptions(possibleContentValues);
                        }
                    }
                });
        }

        /// <summary>
        /// Listener form used by widgets; it never resets the pause flag.
        /// </summary>
        private void InvokeInputChange()
        {
            InvokeInputChange(false);
        }

        /// <summary>
        /// Routes an edit to _onAnyInputChange unless the form is being written from code or
        /// changes are paused.
        /// </summary>
        private void InvokeInputChange(bool resetPause)
        {
            if (_isInitializingProspect)
                return;
            
            // Imports pass true to clear a pause left set before running the hook.
            if (resetPause)
                _pauseChange = false;

            if (!_pauseChange)
                _onAnyInputChange?.Invoke();
        }

        /// <summary>
        /// Schedules RefreshInputValidators on the next frame under a fixed ID, so the refresh runs
        /// after the current frame's writes.
        /// </summary>
        private void DirtyInputValidators()
        {
            InputHandler.Instance.CallNextFrameId(
                $"{nameof(ApplicationAreaDataModal)}_{nameof(RefreshInputValidators)}", RefreshInputValidators);
        }

        /// <summary>
        /// Redraws every validator's indicator; it does nothing when the validation system is off.
        /// </summary>
        private void RefreshInputValidators()
        {
            if (!ApplicationAreaDataModal.UseFormValidationSystem)
                return;

            foreach (var v in _inputValidators)
            {
                v.RefreshIndicators();
            }
        }

        /// <summary>
        /// The bar shows while loading, and the inputs are visible only when loading has ended
        /// without error.
        /// </summary>
        private void RefreshLoadingVisuals()
        {
            _loadingBar.gameObject.SetActive(_isLoadingData);
            _inputFader.SetVisible(!_isLoadingData && !_errorLoadingData);
        }

        /// <summary>
        /// Empty or whitespace messages hide the note text object; the text is still assigned.
        /// </summary>
        private void SetNotesText(string message)
        {
            var hasMessage = !message.IsNullOrWhitespace();
            _messageText.gameObject.SetActive(hasMessage);
            _messageText.text = message;
        }

        /// <summary>
        /// Stores the export flag and marks the options menu for rebuild, so the Export entry's
        /// interactability updates.
        /// </summary>
        private void SetCanExport(bool canExport)
        {
            _canExport = canExport;
            MarkOptionsRefreshed();
        }

        #endregion
        #endregion

        /// <summary>
        /// Set while the form is written from code; InvokeInputChange ignores edits while it is
        /// true.
        /// </summary>
        private bool _isInitializingProspect = false;
        private const int NumProbabilityDecimals = 2;
        /// <summary>
        /// Set only around the license UI initialisation; an import's InvokeInputChange(true)
        /// clears it.
        /// </summary>
        private bool _pauseChange = false;
        private bool _canExport;

        /// <summary>
        /// Parses an interpreted float value from a labelled input element
        /// </summary>
        public static float ParseInput(TMP_InputField input, float defaultValue = float.NaN)
        {
            // NumberStyles.Any also accepts group separators and currency symbols; with "." as
            // decimal and "," as group separator, "1,5" reads as 15. Callers widen the float to
            // double, so "0.1" arrives as about 0.10000000149.
            if (!float.TryParse(input.text, NumberStyles.Any, Utils.FormattingExtensions.InstalledCultureFormat,
                    out var f))
                return defaultValue;

            return f;
        }
    }
}
