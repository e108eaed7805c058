/*
 * Shows one licence record in a modal and lets the user export it to a spreadsheet. A caller uses
 * OpenLicenceModel, which loads the given model into the modal before opening it.
 * RefreshAndSetData draws the model at once through SetLicence, then RefreshData asks the web
 * client for a fresher record and, on one match, runs SetLicence again. SetLicence fills pooled
 * rows and text fields, restyles everything through SetTheme and then highlights the current
 * status. A separate ownership graph is fetched from the map info panel and cached by DorvorioId.
 * A session counter shared by both async callbacks drops any reply that a later SetLicence call
 * has made stale.
 */
#nullable enable
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BestHTTP;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.API.Filter;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.Utils.WebGlUtils;
using Dorvorio.Shared.Models;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal.Colors;
using Dorvorio.Shared.Models.JALLATOR;
using Dorvorio.Startup;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ICell = NPOI.SS.UserModel.ICell;
using RGB = Dorvorio.Shared.Models.Internal.Colors.RGB;

#endregion

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.QuanorenData.Licence
{
    public class VelvotiaLicenceDataModal : ModalBase
    {
        #region Fields

        /// <summary>
        /// Returned as ModalSubHeader, so every licence opened here shows this text under its
        /// licence name.
        /// </summary>
        public const string JallatorName = "JALLATOR BD Book";

        [Serializable]
        private struct StatusElements
        {
            public TMP_Text InProgress;
            public TMP_Text Firm;
            public TMP_Text Decided;
            public TMP_Text Planned;
            public TMP_Text Undecided;
            public TMP_Text Unknown;
            public TMP_Text PartOfField;
            public TMP_Text AddAward;
            public TMP_Text Relinqd;

            /// <summary>
            /// A new array is built on each read, in the same order as the fields above.
            /// </summary>
            public TMP_Text[] All => new[]
                {InProgress, Firm, Decided, Planned, Undecided, Unknown, PartOfField, AddAward, Relinqd};

            /// <summary>
            /// Matching ignores case because the input is lowered first, e.g. "Part of Field"
            /// becomes "part of field" and returns PartOfField. Any other text, such as a misspelt
            /// status, returns null and no label is highlighted.
            /// </summary>
            public TMP_Text? GetStatusText(string status)
            {
                switch (status.ToLower())
                {
                    case "in progress":
                        return InProgress;
                    case "firm":
                        return Firm;
                    case "decided":
                        return Decided;
                    case "planned":
                        return Planned;
                    case "undecided":
                        return Undecided;
                    case "unknown":
                        return Unknown;
                    case "part of field":
                        return PartOfField;
                    case "add award":
                        return AddAward;
                    case "relinq'd":
                        return Relinqd;
                    default:
                        return null;
                }
            }
        }

        private string[] _statuses = new[]
            {"In progress", "Firm", "Decided", "Planned", "Undecided", "Unknown", "Part of Field", "Add award", "Relinq'd"};

        /// <summary>
        /// The record on screen; null until SetLicence first runs, and the export and refresh code
        /// dereference it with the null-forgiving operator.
        /// </summary>
        private VelvotiaLicenceModel? _model;

        #region Codex title

        [SerializeField]
        private TMP_Text _nameLabel;
        #endregion

        [SerializeField]
        private StatusElements _status;

        #region Ownership

        [Space]
        [SerializeField]
        private TMP_Text _ownershipHeader;
        [SerializeField]
        private WMG_GraphRenderer _JallatorOwnershipGraph;
        [SerializeField]
        private RectTransform _npdOwnershipGraphContainer;
        [SerializeField]
        private TabsController _ownershipGraphTabs;
        #endregion

        #region Info panels 1

        [Space]
        [SerializeField]
        private LabeledElement _awardRound;
        [SerializeField]
        private LabeledElement _validDate;
        [SerializeField]
        private LabeledElement _drillDate;
        [SerializeField]
        private LabeledScrollableText _recentWellDrilled;
        [SerializeField]
        private LabeledScrollableText _rig;

        [SerializeField]
        private LabeledScrollableText _wellType;
        #endregion

        #region Info panels 2

        [SerializeField]
        private LabeledScrollableText _blocks;
        [SerializeField]
        private LabeledScrollableText _areaSection;
        [SerializeField]
        private LabeledScrollableText _region;
        #endregion

        #region Prospect / discovery

        [Space]
        [SerializeField]
        private TMP_Text _prospectOrDiscoveryHeader;
        [SerializeField]
        private RectTransform _prospectOrDiscoveryLayout;
        [SerializeField]
        private TMP_Text _prospectOrDiscoveryDataMissing;
        [SerializeField]
        private CanvasGroup _prospectOrDiscoveryCg;
        #endregion

        #region Pre drill volumes/cos

        [Space]
        [SerializeField]
        private TMP_Text _preDrillVolumesMainHeader;
        [SerializeField]
        private RectTransform _preDrillVolumesLayout;
        [SerializeField]
        private TMP_Text _preDrillVolumesDataMissing;
        [SerializeField]
        private CanvasGroup _preDrillVolumesCg;
        #endregion

        #region Recent updates

        [Space]
        [SerializeField]
        private TMP_Text _recentUpdateHeader;
        [SerializeField]
        private TMP_Text _recentUpdateDate;
        [SerializeField]
        private TMP_Text _recentUpdateInfo;
        [SerializeField]
        private ScrollRect _recentUpdateScrollRect;
        [SerializeField]
        private TMP_Text _recentUpdateDataMissing;
        [SerializeField]
        private CanvasGroup _recentUpdateCg;
        #endregion

        #region Footer

        [Space]
        [SerializeField]
        private Button _sourceButton;
        [SerializeField]
        private TMP_Text _pageNumberText;

        #endregion

        [Space]
        [SerializeField]
        private TMP_Text _name;
        [SerializeField]
        private TMP_Text _mboe;
        [SerializeField]
        private TMP_Text _cos;

        [Space]
        [SerializeField]
        private VelvotiaAttribution _velvotiaAttribution;
        [SerializeField]
        private TMP_Text _sourceLink;

        [Header("Stylables")]
        [SerializeField]
        private TMP_Text[] _text;
        [SerializeField]
        private ScrollRect[] _scrollRects;
        [SerializeField]
        private Image[] _borders;
        [SerializeField]
        private Image[] _scrollIndicators;

        [SerializeField]
        private LabeledScrollableText[] _scrollableText;

        // Content
        [Space]
        [SerializeField]
        private RectTransform[] _rebuildLayouts;

        [Header("Prefabs")]
        [SerializeField]
        private PreDrillVolumeRowUi _preDrillVolumeItemPrefab;
        [SerializeField]
        private ProspectOrDiscoveryItemUi _prospectRefItemPrefab;

        /// <summary>
        /// Rows currently taken from _preDrillUiPool and shown; SetLicence releases them and
        /// SetTheme restyles them.
        /// </summary>
        private readonly List<PreDrillVolumeRowUi> _activePreDrillUi = new List<PreDrillVolumeRowUi>();
        private Pool<PreDrillVolumeRowUi> _preDrillUiPool;

        /// <summary>
        /// Same role as _activePreDrillUi, for the prospect or discovery rows.
        /// </summary>
        private readonly List<ProspectOrDiscoveryItemUi> _activeProspectRefUi =
            new List<ProspectOrDiscoveryItemUi>();
        private Pool<ProspectOrDiscoveryItemUi> _prospectRefPool;

        /// <summary>
        /// Filled only when the properties request in Init succeeds; they stay null otherwise.
        /// </summary>
        private string? _contactMail, _websiteUrl, _bdBookUrl, _bdBookDisclaimer;

        /// <summary>
        /// Text elements that currently show the "Data missing" placeholder. SetLicence rebuilds
        /// this list on each call and SetTheme italicises and dims its entries.
        /// </summary>
        private readonly List<TMP_Text> _dataMissingText = new List<TMP_Text>();

        [Header("Sprites")]
        [SerializeField]
        private Sprite _exportSprite;

        /// <summary>
        /// Raised by each SetLicence call; async callbacks capture it and ignore their reply if it
        /// has changed since the request.
        /// </summary>
        private int _sessionId;

        /// <summary>
        /// DorvorioId of the record the cached ownership graph was built for; it is reset to
        /// Guid.Empty when that graph is destroyed.
        /// </summary>
        private Guid _npdOwnershipGraphId;
        private GameObject? _npdOwnershipGraph;

        public override string ModalHeader => _model?.Licence ?? "";
        public override string ModalSubHeader => JallatorName;

        public override Vector2 ModalSize => new Vector2(610, 480);
        /// <summary>
        /// A single "Export" menu entry that runs ExportExcel.
        /// </summary>
        public override IMenuRow[] Options => new IMenuRow[] { new LabeledAction("Export", _exportSprite, ExportExcel) };

        /// <summary>
        /// Accent colour applied to labels and section headers in SetTheme.
        /// </summary>
        private Color _wBlue => ColorTools.ToUnityColor(21, 176, 213);
        /// <summary>
        /// Colour of the highlighted status label in SetLicence.
        /// </summary>
        private Color _wGreen => ColorTools.ToUnityColor(134, 179, 68);
        #endregion

        #region Methods

        /// <summary>
        /// Sets up the two row pools and the attribution, and keeps the source button disabled
        /// until the properties request reports success.
        /// </summary>
        public override void Init()
        {
            // New rows are instantiated as children of their layout, so a row taken from the pool
            // is already placed; the pool shows rows on get and hides them on release.
            _preDrillUiPool = new Pool<PreDrillVolumeRowUi>(
                () => Instantiate(_preDrillVolumeItemPrefab, _preDrillVolumesLayout),
                i => i.gameObject.SetActive(true),
                i => i.gameObject.SetActive(false));

            _prospectRefPool = new Pool<ProspectOrDiscoveryItemUi>(
                () => Instantiate(_prospectRefItemPrefab, _prospectOrDiscoveryLayout),
                i => i.gameObject.SetActive(true),
                i => i.gameObject.SetActive(false));

            _velvotiaAttribution.InitBase(false);

            _sourceButton.interactable = false;

            // If the request fails, the button stays non-interactive and the links and disclaimer
            // are never set.
            DataManagerFactory.GetJallatorLicenceManager().GetJallatorProperties((properties, success) =>
            {
                _sourceButton.interactable = success;
                if (!success) return;

                _bdBookUrl = properties.LicenceBdBookUrl;
                _bdBookDisclaimer = properties.ModalDisclaimer;
                _contactMail = properties.ContactEmail;
                _websiteUrl = properties.WebsiteUrl;

                _velvotiaAttribution.InitLinks(_websiteUrl, _bdBookDisclaimer, _contactMail);

                _sourceButton.OpenURLOnClick(_bdBookUrl);
            });
        }

        /// <summary>
        /// Restyles the whole modal. It resets every status label to the dimmed menu style, so any
        /// status highlight must be applied after this call, as SetLicence does.
        /// </summary>
        public override void SetTheme(IUiStyle style)
        {
            foreach (TMP_Text statusElement in _status.All)
            {
                statusElement.StyleText(TextType.Menu);
                statusElement.SetAlpha(0.5f);
            }

            foreach (LabeledScrollableText? scroll in _scrollableText)
            {
                scroll.SetTheme(style);
                scroll.LabelElement.color = _wBlue;

                // Reaches these images by child index, so reordering the children of the
                // scrollable text prefab would colour the wrong objects or fail to find an Image.
                scroll.transform.GetChild(1).GetChild(2).GetComponent<Image>().color = style.UiMedium;
                scroll.transform.GetChild(1).GetChild(3).GetComponent<Image>().color = style.UiMedium;
            }

            LabeledElement[] labeledElements = {_awardRound, _validDate, _drillDate};
            foreach (LabeledElement? element in labeledElements)
            {
                element.SetTheme(style);
                element.LabelElement.color = _wBlue;
            }

            new[]
                {
                    _prospectOrDiscoveryHeader, _preDrillVolumesMainHeader,
                    _ownershipHeader, _recentUpdateHeader, _recentUpdateDate, _recentUpdateInfo
                }
                .StyleText(TextType.Menu);

            // The three section placeholders are always styled as dimmed italics, whether or not
            // they are visible.
            foreach (TMP_Text? tmpText in new[]
                {_prospectOrDiscoveryDataMissing, _preDrillVolumesDataMissing, _recentUpdateDataMissing})
            {
                tmpText.StyleText(TextType.Menu);
                tmpText.fontStyle = FontStyles.Italic;
                tmpText.SetAlpha(0.5f);
            }

            // Pooled rows that are already active are restyled here too, so a theme change reaches
            // rows drawn earlier.
            foreach (ProspectOrDiscoveryItemUi item in _activeProspectRefUi)
            {
                item.SetTheme(style);
            }

            foreach (PreDrillVolumeRowUi item in _activePreDrillUi)
            {
                item.SetTheme(style);
            }

            _ownershipHeader.color = _wBlue;
            _prospectOrDiscoveryHeader.color = _wBlue;
            _preDrillVolumesMainHeader.color = _wBlue;
            _recentUpdateHeader.color = _wBlue;

            _sourceButton.StyleLink(_sourceButton.GetComponent<TMP_Text>(), style);
            _sourceButton.StyleSubElements(style);
            _pageNumberText.StyleText(TextType.Menu);
            _pageNumberText.SetAlpha(0.6f);

            _name.StyleText(TextType.Menu);
            _mboe.StyleText(TextType.Menu);
            _cos.StyleText(TextType.Menu);

            _sourceLink.StyleText(TextType.Menu);
            _velvotiaAttribution.SetTheme(style);

            _JallatorOwnershipGraph.SetTheme(style);
            // The cached ownership graph may be absent, in which case the null-conditional call
            // skips it.
            _npdOwnershipGraphContainer.GetComponentInChildren<WMG_GraphRenderer>()?.SetTheme(style);

            _text.StyleTextKeepSize();

            foreach (ScrollRect? scrollRect in _scrollRects)
            {
                scrollRect.StyleScrollRect(style, toggleScrollbars: false);
            }

            foreach (Image? border in _borders)
            {
                border.color = style.Button;
            }

            foreach (Image? scrollIndicator in _scrollIndicators)
            {
                scrollIndicator.color = style.UiMedium;
            }

            // Only the elements that SetLicence recorded as missing data get the italic, dimmed
            // placeholder look.
            foreach (TMP_Text text in _dataMissingText)
            {
                text.fontStyle = FontStyles.Italic;
                text.SetAlpha(0.5f);
            }

            _ownershipGraphTabs.SetTheme(style);

            _recentUpdateDate.SetAlpha(.75f);
        }

        /// <summary>
        /// Data is set before the modal opens, so the first frame shows the new licence and not the
        /// previous one.
        /// </summary>
        public static void OpenLicenceModel(VelvotiaLicenceModel model)
        {
            ModalsContainer modals = UiManager.Instance.Canvases.MainCanvas.ModalsContainer;
            modals.GetModal<VelvotiaLicenceDataModal>().RefreshAndSetData(model);
            modals.Open<VelvotiaLicenceDataModal>(null);
        }

        #region Helpers

        /// <summary>
        /// Uses the licensee's configured colour, except when the colour manager answers with its
        /// fallback grey; then a random grey is used. The check compares the string forms of the
        /// two RGB values.
        /// </summary>
        private Color GetColor(string company)
        {
            RGB color = ColorManager.Instance.GetLicenceeColor(company);
            if (color.ToString() != ColorManager.FallbackGrayColor.ToString())
                return color.ToUnityColor();

            return ColorTools.RandomGrey();
        }

        #endregion

        #region Excel

        /// <summary>
        /// Builds a one-sheet workbook with a header row at index 0 and the licence in row 1, and
        /// writes it only when the dialog was not cancelled and returned a path.
        /// </summary>
        private void ExportExcel()
        {
            PlatformSpecificCodeSwitcher.ExportExcelFile($"jallator_{_model!.Licence}.xlsx", (cancelled, path) =>
            {
                if (!cancelled)
                {
                    // The order here must match the order of the cells written below, because each
                    // value goes to the next column through cellIndex; both lists have eighteen
                    // entries.
                    string[] headers =
                    {
                        "Licence",
                        "Ownership",
                        "Award round",
                        "Valid date",
                        "Status",
                        "Drill date",
                        "Prospect/discovery name",
                        "Pre drill Volumes and CoS",
                        "Recent Well Drilled",
                        "Rig",
                        "NpdId",
                        "Block numbers",
                        "Area section",
                        "Region",
                        "Page number ",
                        "Date Updated",
                        "Update Info",
                        "WellType"
                    };
                    IWorkbook workbook = new XSSFWorkbook();
                    ISheet sheet = workbook.CreateSheet("JALLATOR Licence Data");
                    IRow headerRow = sheet.CreateRow(0);
                    for (int i = 0; i < headers.Length; i++)
                    {
                        headerRow.CreateCell(i).SetCellValue(headers[i]);
                    }
                    IRow dataRow = sheet.CreateRow(1);
                    int cellIndex = 0;
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.Licence);
                    // Owners are joined as "name share" pairs separated by commas, e.g. "NameA
                    // text1, NameB text2".
                    string ownershipData = string.Join(", ",
                        _model.CompanyOwnership.Select(ownership => ownership.NpdName + " " + ownership.CompanyShareAsText));
                    dataRow.CreateCell(cellIndex++).SetCellValue(ownershipData);
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.AwardRound);
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.ValidDate);
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.Status);
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.DrillDate);
                    string prospectOrDiscoveryNames = string.Join(", ", _model.ProspectOrDiscoveryName);
                    dataRow.CreateCell(cellIndex++).SetCellValue(prospectOrDiscoveryNames);

                    // Each pre-drill entry becomes "name mboe cos", and entries are separated by
                    // semicolons so they stay apart from the comma-separated lists.
                    string preDrillVolumesCos = string.Join("; ",
                        _model.PreDrillVolumesCos.Select(preDrill => preDrill.Name + " " + preDrill.Mboe + " " + preDrill.Cos));
                    dataRow.CreateCell(cellIndex++).SetCellValue(preDrillVolumesCos);
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.RecentWellDrilled);
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.Rig);
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.NpdId);
                    // A null block list becomes an empty cell, in line with how SetLicence shows
                    // it.
                    string blocks = _model.Blocks != null ? string.Join(", ", _model.Blocks) : string.Empty;
                    dataRow.CreateCell(cellIndex++).SetCellValue(blocks);
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.AreaSection);
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.Region);
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.PageNumber);
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.DateUpdated);
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.UpdateInfo);
                    dataRow.CreateCell(cellIndex++).SetCellValue(_model.WellType);
                    if (path != null)
                    {
                        // FileMode.Create overwrites a file that already exists at the chosen
                        // path.
                        using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                        {
                            workbook.Write(stream);
                        }
                    }
                }
            });
        }

        #endregion

        #region Data setters

        /// <summary>
        /// Draws the given model at once, then asks the server for fresher data. RefreshData
        /// captures the session id that this SetLicence call has just set.
        /// </summary>
        private void RefreshAndSetData(VelvotiaLicenceModel model)
        {
            SetLicence(model);
            RefreshData();
        }

        /// <summary>
        /// Renders a model into every section and starts the ownership graph request when needed.
        /// It runs once from RefreshAndSetData and may run again from the RefreshData reply.
        /// </summary>
        private void SetLicence(VelvotiaLicenceModel model)
        {
            _sessionId++;
            _model = model;
            SetHeader(model.Licence);
            _nameLabel.text = model.Licence;
            _nameLabel.StyleText(TextType.Menu);
            // Each licence opens on the first ownership tab, even if the previous one was left on
            // the second.
            _ownershipGraphTabs.SetTab(0);

            // Slices are labelled with VelvoTiaame but coloured by NpdName through GetColor.
            PieGraphModel.PieItem[] items = new PieGraphModel.PieItem[model.CompanyOwnership.Length];

            for (int i = 0; i < model.CompanyOwnership.Length; i++)
            {
                JallatorOwnership ownership = model.CompanyOwnership[i];
                items[i] = new PieGraphModel.PieItem(
                    ownership.VelvoTiaame,
                    (float) ownership.CompanyShare,
                    GetColor(ownership.NpdName));
            }

            _JallatorOwnershipGraph.InitPieGraph(new PieGraphModel(Shared.Models.Internal.InfoPanels.SerializablePieGraphModel.PieType.Generic, items));

            // The previous licence's rows are released before rows for this model are taken from
            // the pools.
            _activePreDrillUi.ReturnToPoolAndClear(_preDrillUiPool);
            _activeProspectRefUi.ReturnToPoolAndClear(_prospectRefPool);

            // Prospect or discovery list
            bool prospectOrDiscovery = model.ProspectOrDiscoveryName.Length > 0 &&
                                       !model.ProspectOrDiscoveryName.GetFirst()!.IsNullOrWhitespace();
            // Only the first name is checked: for ["", "X"] the whole section shows as missing,
            // faded to 0.4 alpha, and "X" is not drawn.
            _prospectOrDiscoveryDataMissing.gameObject.SetActive(!prospectOrDiscovery);
            _prospectOrDiscoveryCg.alpha = prospectOrDiscovery ? 1f : 0.4f;
            if (prospectOrDiscovery)
            {
                foreach (string name in model.ProspectOrDiscoveryName)
                {
                    _activeProspectRefUi.Add(_prospectRefPool.Get().Init(name));
                }
            }

            // Pre drill volumes and cos
            bool preDrillData = model.PreDrillVolumesCos.Length > 0 &&
                                model.PreDrillVolumesCos.GetFirst()!.HasData;
            // As with prospects, only the first entry's HasData decides whether any pre-drill rows
            // are drawn.
            _preDrillVolumesDataMissing.gameObject.SetActive(!preDrillData);
            _preDrillVolumesCg.alpha = preDrillData ? 1f : 0.4f;
            if (preDrillData)
            {
                foreach (VelvotiaLicenceModel.PreDrillVolume item in model.PreDrillVolumesCos)
                {
                    _activePreDrillUi.Add(_preDrillUiPool.Get().Init(item));
                }
            }

            // Recent updates 
            bool recentUpdate = !model.UpdateInfo.IsNullOrWhitespace();
            _recentUpdateDataMissing.gameObject.SetActive(!recentUpdate);
            _recentUpdateCg.alpha = recentUpdate ? 1f : 0.4f;

            // Elements flagged on the previous call go back to normal style first, since the list
            // is about to be rebuilt and SetTheme only touches the elements in the new list.
            foreach (TMP_Text text in _dataMissingText)
            {
                text.fontStyle = FontStyles.Normal;
            }

            string dataMissingText = "Data missing";

            _dataMissingText.Clear();
            // Writes the value or the placeholder; null and whitespace-only values both count as
            // missing and are recorded for SetTheme.
            void SetElement(TMP_Text textElement, string text)
            {
                bool hasData = !text.IsNullOrWhitespace();
                textElement.text = hasData ? text : dataMissingText;
                if (!hasData) _dataMissingText.Add(textElement);
            };

            SetElement(_awardRound.Text, model.AwardRound);
            SetElement(_validDate.Text, model.ValidDate);
            SetElement(_drillDate.Text, model.DrillDate);
            SetElement(_recentWellDrilled.TextElement, model.RecentWellDrilled);
            SetElement(_rig.TextElement, model.Rig);
            // A null block list is joined as an empty string, which SetElement then shows as
            // missing.
            SetElement(_blocks.TextElement, model.Blocks != null ? string.Join(", ", model.Blocks) : string.Empty);
            SetElement(_areaSection.TextElement, model.AreaSection);
            SetElement(_region.TextElement, GetRegionName(model.Region));
            SetElement(_recentUpdateInfo, model.UpdateInfo);

            // The well type row is hidden when blank, not given the placeholder; its text is still
            // set through GetWellType.
            _wellType.ContentText = GetWellType(model.WellType);
            _wellType.gameObject.SetActive(!model.WellType.IsNullOrWhitespace());

            _recentUpdateDate.text = model.DateUpdated ?? "";
            // A negative page number shows the placeholder, while zero shows "Page: 0".
            _pageNumberText.text = model.PageNumber >= 0 ? $"Page: {model.PageNumber}" : dataMissingText;

            // SetTheme must run after the placeholders are recorded so it can italicise them, and
            // before the status highlight, which it would otherwise reset.
            SetTheme(ApplicationSettings.Theme.UiStyle);

            TMP_Text? statusText = _status.GetStatusText(model.Status);
            // Unity's implicit bool check is false for null, so an unrecognised status leaves all
            // labels dimmed.
            if (statusText)
            {
                statusText.StyleText(TextType.Header3);
                statusText.color = _wGreen;
            }

            // Rebuild layouts to update scroll rects
            foreach (RectTransform layout in _rebuildLayouts)
            {
                // Layouts are rebuilt now and again on the next frame, so the scroll rects pick up
                // sizes that only settle after this frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(layout);
                InputHandler.Instance.CallNextFrame(() => { LayoutRebuilder.ForceRebuildLayoutImmediate(layout); });
            }

            // The NPD ownership graph is cached per DorvorioId. It is only destroyed and
            // re-requested when the record differs from the one the graph was built for, so
            // re-running SetLicence after RefreshData for the same licence keeps the existing
            // chart and does no second fetch.
            bool npdOwnershipOutdated = !_npdOwnershipGraphId.Equals(model.DorvorioId);
            if (_npdOwnershipGraph && npdOwnershipOutdated)
            {
                Destroy(_npdOwnershipGraph);
                _npdOwnershipGraphId = Guid.Empty;
                // Clearing the id as well means a failed or graph-less reply leaves the record
                // marked as outdated, so the next call asks again.
                _npdOwnershipGraph = null;
            }

            // The second tab stays disabled until a reply brings a pie graph tab; if none arrives,
            // it stays disabled.
            if (npdOwnershipOutdated)
            {
                _ownershipGraphTabs.Tabs[1].Button.interactable = false;
                int requestSessionId = _sessionId;
                MapObject.GetInfoPanelView(model.DorvorioId, view =>
                {
                    Debug.Log("ApplyChartFromInfoPanel");
                    // Stale reply check: only the most recent SetLicence call may attach a graph.
                    // A refresh that leaves DorvorioId unchanged also bumps the session. That is
                    // harmless, because the guard at the top of the method skips the request
                    // entirely when the id already matches.
                    if (requestSessionId != _sessionId) return;
                    // Only the pie graph tab content is kept; the content of every other tab in
                    // the view is destroyed.
                    foreach (ITabView tabView in view.Tabs)
                    {
                        RectTransform content = tabView.GetContent();
                        if (tabView is GenericPieGraphTabView)
                        {
                            _ownershipGraphTabs.Tabs[1].Button.interactable = true;
                            // The content is moved into the container, stretched to fill it and
                            // its scale is reset so it keeps its size under the new parent.
                            content.SetParent(_npdOwnershipGraphContainer);
                            content.Stretch();
                            content.transform.localScale = Vector3.one;
                            // The id is taken from the current model, which the session check
                            // above ties to the request that made this reply.
                            _npdOwnershipGraphId = _model!.DorvorioId;
                            _npdOwnershipGraph = content.gameObject;
                        }
                        else
                            Destroy(content.gameObject);
                    }
                });
            }
        }

        /// <summary>
        /// Searches for exactly one record whose content type, type and reference id all match, the
        /// id being the current model's DorvorioId.
        /// </summary>
        private void RefreshData()
        {
            int requestSessionId = _sessionId;
            SearchFilterDto searchFilter = new SearchFilterDto(new[]
            {
                new QueryParameterDto(
                    logicalOperator: "and", propertyName: "ContentType", comparisonOperator: "=", value: "LicenceData"),
                new QueryParameterDto(
                    logicalOperator: "and", propertyName: "Type", comparisonOperator: "=", value: "BD Book licence data"),
                new QueryParameterDto(
                    logicalOperator: "and", propertyName: "ReferenceContentId", comparisonOperator: "=", value: _model!.DorvorioId),
            });

            SessionManager.Instance.WebClient.Search(searchFilter, (HTTPRequest request, HTTPResponse? res) =>
            {
                Debug.Log("RefreshData");
                // Discards the reply when SetLicence has run since the request, e.g. when another
                // licence was opened meanwhile.
                if (_sessionId != requestSessionId) return;

                if (res.IsNonNullAndSuccess())
                {
                    RootObject parsed = JsonConvert.DeserializeObject<RootObject>(res!.DataAsText);

                    // With zero results or with several, the data already on screen stays
                    // unchanged and only a log entry is written.
                    if (parsed.Result.Length == 0)
                    {
                        Debug.Log($"Got zero results for {_model!.Licence}");
                        return;
                    }

                    if (parsed.Result.Length > 1)
                    {
                        Debug.LogWarning($"Got more than 1 result for {_model!.Licence}. Should not happen.");
                        return;
                    }

                    // Values holds a JSON object that is deserialised a second time into a
                    // dictionary. Licence name and DorvorioId come from the current model, not from
                    // the response.
                    VelvotiaLicenceModel model = VelvotiaLicenceModel.ParseModel(
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(
                            parsed.Result.First().Values.ToString()),
                        name: _model!.Licence, _model!.DorvorioId);
                    SetLicence(model);
                }
                else
                {
                    // A failed or missing response leaves the current data on screen and only logs
                    // the error.
                    Debug.LogError($"Velvotia licence data parsing failed. {res.FormatMessage()}");
                }
            });
        }


        /// <summary>
        /// Matching is case-sensitive: "W" and "A" are expanded, while any other code, including
        /// "w", is returned unchanged.
        /// </summary>
        private string GetWellType(string typeShort)
        {
            switch (typeShort)
            {
                case "W":
                    return "Wildcat";
                case "A":
                    return "Appraisal";
                default:
                    return typeShort;
            }
        }

        /// <summary>
        /// Known region codes map to full sea names; any other value, including an empty one,
        /// passes through unchanged, so SetElement can still flag it as missing.
        /// </summary>
        private string GetRegionName(string shortName)
        {
            switch (shortName)
            {
                case "NWS":
                    return "Norwegian Sea";
                case "NNS":
                    return "Northern North Sea";
                case "CNS":
                    return "Central North Sea";
                case "BS":
                    return "Barents Sea";
                default:
                    return shortName;
            }
        }

        #endregion

        #endregion
    }
}
