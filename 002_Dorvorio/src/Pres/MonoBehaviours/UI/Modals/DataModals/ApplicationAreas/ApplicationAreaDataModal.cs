/*
 * Shows and edits one application area in a modal window. OpenAndSetCurrent records the area and
 * fetches its raw data. When that arrives, Show fills the inputs, work programme and participant
 * rows, and LoadProspects adds prospect rows. Every asynchronous answer first checks _current or
 * _data, so answers for an area no longer shown are dropped. GetCurrent rebuilds an area from what
 * is on screen; Save sends it and shows it as the new loaded data, and ExportExcelFile chains
 * three web calls to get the template before handing it to ApplicationManager.ExportToExcel. Init
 * must run before opening, since it sets _applications and the save listener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.API.Filter;
using Dorvorio.Pres.MapObjects;
using MainCanvasUtility = Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal.Utils;
using Dorvorio.Shared.Models.NOD.Applications;
using Dorvorio.Shared.Models.NOD.Prospect;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas
{
    /// <summary>
    /// The data window of an application area (an area applied for in a licensing round): its
    /// fields, one row per participant company, its work programme and the prospects that refer
    /// to it, loaded from the cloud when opened. Save writes the edited area through
    /// ApplicationManager.UpdateApplication; "Export Excel" fills the application template.
    /// </summary>
    public class ApplicationAreaDataModal : ModalBase
    {
        /// <summary>
        /// The forms check their inputs with the input validation elements (rule, example and
        /// saved value beside each field) rather than only on save.
        /// </summary>
        public static bool UseFormValidationSystem => true;

        /// <summary>The application template's file on the NodApaProperties content.</summary>
        private const string ExcelTemplateFileName = "applicationdata.xlsx";

        /// <summary>
        /// SetMessage hides this text whenever the message is empty.
        /// </summary>
        [SerializeField] private TMP_Text _messageText;

        [Header("Application")]
        [SerializeField] private LabeledElement _nameInput;
        [SerializeField] private LabeledElement _applicationIdInput;
        [SerializeField] private LabeledElement _applicationNoInput;
        [SerializeField] private LabeledElement _applicationYearInput;
        [SerializeField] private LabeledElement _regionInput;
        [SerializeField] private LabeledElement _blocksInput;
        [SerializeField] private LabeledElement _stratigraphicInput;
        [SerializeField] private LabeledElement _stratigraphicDelimitationInput;
        [SerializeField] private LabeledElement _licenceReferenceInput;
        [SerializeField] private LabeledElement _expectedDateGrantedInput;
        [SerializeField] private LabeledElement _expectedDateValidToInput;
        [SerializeField] private LabeledElement _commentsInput;
        [SerializeField] private LabeledElement _extensionPeriodInput;

        [Header("Rows")]
        [SerializeField] private RectTransform _participantsContainer;
        [SerializeField] private ParticipantLinePrefab _participantPrefab;
        [SerializeField] private WorkProgramRearrangableLayout _workProgramLayout;
        [SerializeField] private RectTransform _prospectsContainer;
        [SerializeField] private ProspectLinePrefab _prospectPrefab;

        [Space]
        [SerializeField] private Button _saveButton;
        [SerializeField] private Sprite _exportSprite;

        /// <summary>
        /// UI rows only; a row removed by its own button is taken out here so GetCurrent no longer
        /// sees it.
        /// </summary>
        private readonly List<ParticipantLinePrefab> _participantRows = new List<ParticipantLinePrefab>();
        private readonly List<ProspectLinePrefab> _prospectRows = new List<ProspectLinePrefab>();
        /// <summary>
        /// Row data for the prospects, kept in the order their answers arrived; this list, not the
        /// UI rows, goes to the Excel export.
        /// </summary>
        private readonly List<ProspectRowData> _prospects = new List<ProspectRowData>();
        /// <summary>
        /// Not readonly because Show replaces it on every load.
        /// </summary>
        private RearrangableList<WorkProgramData> _workProgram = new RearrangableList<WorkProgramData>();
        /// <summary>
        /// Shared with the work programme layout and every participant row through BaseInit; it is
        /// true while an area's data is being fetched.
        /// </summary>
        private readonly BoolWatchable _isLoadingData = new BoolWatchable();
        private string _header = "Application area";
        /// <summary>
        /// The area whose answers are still wanted; callbacks compare against it to drop stale
        /// results.
        /// </summary>
        private MapObject _current;
        /// <summary>
        /// Null until an area loads, or after a failed load; Save and the Export option depend on
        /// it.
        /// </summary>
        private IApplicationArea _data;
        private bool _allowEditing;
        /// <summary>
        /// Null when the factory's manager is not an ApplicationManager; OpenAndSetCurrent then
        /// only shows a message.
        /// </summary>
        private ApplicationManager _applications;

        /// <inheritdoc />
        public override string ModalHeader => _header;

        /// <inheritdoc />
        public override Vector2 ModalSize => new Vector2(900, 600);

        /// <inheritdoc />
        /// <inheritdoc />
        public override IMenuRow[] Options => new IMenuRow[]
        {
            new LabeledAction("Export Excel", _exportSprite, ExportExcelFile) { IsInteractable = _data != null }
        };

        /// <summary>
        /// A new array on each read, used to toggle editing on every field and to theme them all.
        /// </summary>
        private LabeledElement[] Inputs => new[]
        {
            _nameInput, _applicationIdInput, _applicationNoInput, _applicationYearInput, _regionInput, _blocksInput,
            _stratigraphicInput, _stratigraphicDelimitationInput, _licenceReferenceInput, _expectedDateGrantedInput,
            _expectedDateValidToInput, _commentsInput, _extensionPeriodInput
        };

        /// <inheritdoc />
        public override void Init()
        {
            // The "as" cast gives null rather than throwing when another manager type is returned.
            _applications = DataManagerFactory.GetApplicationManager() as ApplicationManager;
            _saveButton.onClick.AddListener(Save);
            // The lambda reads the field when it runs, so after Show replaces _workProgram a
            // removal hits the current list.
            _workProgramLayout.OnRemove = data => _workProgram.Remove(data);
        }

        /// <summary>
        /// The licensee names of the current licences, for the participant company choices;
        /// false when the licence data cannot be reached.
        /// </summary>
        public static void GetCurrentLicenseLicensees(Action<string[], bool> onLoaded)
        {
            if (DataManagerFactory.GetLicenceManager() is LicenceManager licences)
            {
                // A null list from the cloud becomes an empty array with false; otherwise the
                // names come with true.
                licences.GetLicenseesFromCloud(list => onLoaded?.Invoke(list?.ToArray() ?? Array.Empty<string>(), list != null));
            }
            else
            {
                onLoaded?.Invoke(Array.Empty<string>(), false);
            }
        }

        /// <summary>
        /// Opens the window on the given area and loads its data; editing is allowed when
        /// <paramref name="allowEditing"/> is true.
        /// </summary>
        public void OpenAndSetCurrent(MapObject area, bool allowEditing)
        {
            // Set first, so any answer still pending for the previous area fails its _current
            // check.
            _current = area;
            _allowEditing = allowEditing;
            _header = area?.Name ?? "Application area";
            ModalsContainer.Open<ApplicationAreaDataModal>();
            SetHeader(_header);
            // Clears the fields and rows of the previously shown area before the new data arrives.
            Show(null);
            SetMessage("Loading...");
            _saveButton.gameObject.SetActive(allowEditing);
            foreach (var input in Inputs)
            {
                // Only the top fields are toggled here; the rows and work programme get the
                // editing flag through their own Init calls.
                input.InputFieldTmp.interactable = allowEditing;
            }

            // With no area or no manager, the window stays open with empty fields and a message.
            if (area == null || _applications == null)
            {
                SetMessage("No application area data available");
                return;
            }

            _isLoadingData.Value = true;
            SetIsLoading(true);
            _applications.GetApplicationAreaRawFromCloud(area.ContentId, (data, success) =>
            {
                // A late answer for an area no longer shown is dropped.
                if (_current != area)
                {
                    return;
                }
                _isLoadingData.Value = false;
                // Only the answer for the current area clears the loading state.
                SetIsLoading(false);
                if (!success || data == null)
                {
                    SetMessage("Failed loading application area data");
                    return;
                }
                SetMessage(string.Empty);
                Show(data);
                // Prospects are searched only after the area itself has loaded successfully.
                LoadProspects(area);
            });
        }

        /// <summary>
        /// Fills the fields and the participant and work programme rows from the area; null
        /// clears them.
        /// </summary>
        private void Show(IApplicationArea data)
        {
            // Options reads _data for the Export action's interactability, so _data is set before
            // the options refresh.
            _data = data;
            MarkOptionsRefreshed();
            // Destroyed Unity objects compare equal to null, so rows already destroyed are
            // skipped.
            foreach (var row in _participantRows.Where(r => r != null))
            {
                Destroy(row.gameObject);
            }
            _participantRows.Clear();

            _nameInput.InputFieldTmp.text = data?.Name ?? string.Empty;
            _applicationIdInput.InputFieldTmp.text = data?.ApplicationId ?? string.Empty;
            // With null data the whole chain is null and the field becomes empty.
            _applicationNoInput.InputFieldTmp.text = data?.ApplicationNo.ToString() ?? string.Empty;
            _applicationYearInput.InputFieldTmp.text = data?.ApplicationYear.ToString() ?? string.Empty;
            _regionInput.InputFieldTmp.text = data?.Region ?? string.Empty;
            _blocksInput.InputFieldTmp.text = string.Join(", ", data?.Blocks ?? Array.Empty<string>());
            _stratigraphicInput.InputFieldTmp.text = data?.Stratigraphic ?? string.Empty;
            _stratigraphicDelimitationInput.InputFieldTmp.text = data?.StratigraphicDelimitation ?? string.Empty;
            _licenceReferenceInput.InputFieldTmp.text = data?.LicenseReferenceForAdditionalAcreage ?? string.Empty;
            _expectedDateGrantedInput.InputFieldTmp.text = FormatDate(data?.ExpectedDateGranted);
            _expectedDateValidToInput.InputFieldTmp.text = FormatDate(data?.ExpectedDateValidTo);
            _commentsInput.InputFieldTmp.text = data?.Comments ?? string.Empty;
            _extensionPeriodInput.InputFieldTmp.text = data?.WorkProgram.ExtensionPeriod.ToString() ?? string.Empty;

            // Rows follow the phase order; each row's phase is then its position in the layout.
            _workProgram = new RearrangableList<WorkProgramData>((data?.WorkProgram.Phases ?? new List<WorkProgramInfo>())
                .OrderBy(p => p.Phase).Select(p => new WorkProgramData(p)));
            // The layout is given the new list each load, replacing the one from any earlier area.
            _workProgramLayout.BaseInit(_workProgram, _allowEditing, _isLoadingData);
            _workProgramLayout.Init(_workProgram);

            // With null data the window is left cleared, with no participant rows.
            if (data == null)
            {
                return;
            }

            // The success flag is ignored: when licensees cannot be loaded, the choices are just
            // the area's own participant companies.
            GetCurrentLicenseLicensees((companies, _) =>
            {
                // Rows of an earlier answer or another area are not added.
                if (_data != data)
                {
                    return;
                }

                // The choices merge current licensees with the area's companies, e.g. licensees
                // {A, B} and participants {B, C} give {A, B, C}, so a company no longer licensed
                // can still be chosen.
                var available = companies.Union(data.Participants.Select(p => p.CompanyName)).Distinct().ToArray();
                foreach (var participant in data.Participants)
                {
                    var row = Instantiate(_participantPrefab, _participantsContainer).BaseInit(_isLoadingData);
                    row.Init(participant,
                        participant.CompanyName == data.ApplicationDeliveredBy,
                        participant.CompanyName == data.FeePaidBy,
                        available,
                        _allowEditing);
                    // Removing the row from the list is what drops the participant from GetCurrent
                    // and from the save.
                    row.OnRemove = () =>
                    {
                        _participantRows.Remove(row);
                        Destroy(row.gameObject);
                    };
                    // One company delivers the application and one pays the fee: marking a row
                    // unmarks the others.
                    row.MarkedAsDelivers.OnValueChanged += () =>
                    {
                        // Only a row being marked clears the others; unmarking a row leaves the
                        // rest unchanged.
                        foreach (var other in _participantRows.Where(r => row.MarkedAsDelivers && r != row)) other.SetDelivers(false);
                    };
                    row.MarkedAsFeePayer.OnValueChanged += () =>
                    {
                        foreach (var other in _participantRows.Where(r => row.MarkedAsFeePayer && r != row)) other.SetPaysFee(false);
                    };
                    _participantRows.Add(row);
                }
            });
        }

        /// <summary>
        /// One row per prospect whose licence reference is this area, with its cases' volumes; a
        /// prospect that fails to load gets an error row.
        /// </summary>
        private void LoadProspects(MapObject area)
        {
            foreach (var row in _prospectRows.Where(r => r != null))
            {
                Destroy(row.gameObject);
            }
            // Rows and their data are cleared together so the export list matches what is shown.
            _prospectRows.Clear();
            _prospects.Clear();

            // Searches ProspectRaw content whose LicenceRef.ContentId is this area and asks only
            // for the ReferenceContentId field of each hit.
            var filter = new SearchFilterDto(new List<string> { "ReferenceContentId" },
                new[]
                {
                    new QueryParameterDto("AND", "ContentType", "=", "ProspectRaw"),
                    new QueryParameterDto("AND", "LicenceRef.ContentId", "=", area.ContentId)
                });
            SessionManager.Instance.WebClient.Search(filter, (_, res) =>
            {
                // A failed search adds no rows and shows no message.
                if (_current != area || !res.IsNonNullAndSuccess())
                {
                    return;
                }

                foreach (var item in res.GetDataModelResultAsJsonObjectArray())
                {
                    // One fetch per hit; answers may arrive in any order, so rows follow arrival
                    // order rather than search order.
                    DataManagerFactory.GetProspectManager().GetNpdProspectRawFromCloud(Guid.Parse(item["ReferenceContentId"].ToString()),
                        (prospect, success) =>
                        {
                            if (_current != area)
                            {
                                return;
                            }

                            // A failed or empty answer still adds a row, as
                            // ProspectRowData.ErrorRow.
                            var data = success && prospect != null ? ToRowData(prospect) : ProspectRowData.ErrorRow;
                            // An export started before every answer arrives includes only the
                            // prospects loaded so far.
                            _prospects.Add(data);
                            var row = Instantiate(_prospectPrefab, _prospectsContainer).BaseInit();
                            row.Init(data, _allowEditing);
                            _prospectRows.Add(row);
                        });
                }
            });
        }

        private static ProspectRowData ToRowData(INpdProspect prospect)
        {
            // Empty cases are skipped and the per-case arrays below stay aligned by index, e.g.
            // with Case1 and Case3 present every array has two entries, Case1's first.
            var cases = new[] { prospect.Case1, prospect.Case2, prospect.Case3 }.Where(c => c != null).ToArray();
            return new ProspectRowData(prospect.Name, prospect.ProspectType.ToString(), prospect.ContentId.ToString(),
                cases.Select(c => c.HcCase.ToString()).ToArray(), true, cases.Length,
                cases.Select(c => c.RecoverableResources).ToArray(), prospect.Probability, prospect.Reservoir,
                cases.Select(c => c.Parameters).ToArray(),
                cases.Select(c => c.NearestRelevantInfrastructure?.Name).ToArray(),
                cases.Select(c => c.NearestRelevantInfraKm).ToArray());
        }

        /// <summary>
        /// The area as the fields and rows show it now; what the window does not edit (outline,
        /// operator, country, licence type) is kept from the loaded area.
        /// </summary>
        private ApplicationArea GetCurrent()
        {
            string Text(LabeledElement input) => input.InputFieldTmp.text;

            // Requires _data: Save returns early without it and the Export action is only
            // interactable with it.
            var area = new ApplicationArea(Text(_nameInput), _data.ObjectId, _data.Operator, _data.CountryCode, _data.ContentId, _data.GetMultiPolygon())
            {
                ApplicationId = Text(_applicationIdInput),
                ApplicationNo = Text(_applicationNoInput).ParseInt(_data.ApplicationNo),
                ApplicationYear = Text(_applicationYearInput).ParseInt(_data.ApplicationYear),
                Region = Text(_regionInput),
                Blocks = Text(_blocksInput).Split(',').Select(b => b.Trim()).Where(b => b.Length > 0).ToArray(),
                Stratigraphic = Text(_stratigraphicInput),
                StratigraphicDelimitation = Text(_stratigraphicDelimitationInput),
                LicenseReferenceForAdditionalAcreage = Text(_licenceReferenceInput),
                ApplicationDeliveredBy = _participantRows.FirstOrDefault(r => r.MarkedAsDelivers)?.GetCurrentData().CompanyName ?? string.Empty,
                FeePaidBy = _participantRows.FirstOrDefault(r => r.MarkedAsFeePayer)?.GetCurrentData().CompanyName ?? string.Empty,
                ExpectedDateGranted = ParseDate(Text(_expectedDateGrantedInput), _data.ExpectedDateGranted),
                ExpectedDateValidTo = ParseDate(Text(_expectedDateValidToInput), _data.ExpectedDateValidTo),
                Comments = Text(_commentsInput),
                LicenceType = _data.LicenceType
            };
            area.Participants.AddRange(_participantRows.Select(r => r.GetCurrentData()));
            // Phases are taken in on-screen sibling order, so a dragged row's new position becomes
            // its place in the saved programme.
            foreach (var row in _workProgramLayout.LayoutUiItems.OrderBy(r => r.RectTr.GetSiblingIndex()))
            {
                area.WorkProgram.AddPhase(row.GetCurrentData());
            }
            area.WorkProgram.SetExtensionPeriod(Text(_extensionPeriodInput).ParseInt(_data.WorkProgram.ExtensionPeriod));
            // The window does not edit this flag, so the loaded value is kept.
            area.WorkProgram.UseWorkProgramFromAnotherLicense = _data.WorkProgram.UseWorkProgramFromAnotherLicense;
            return area;
        }

        /// <summary>
        /// The null and minimum dates both show as an empty field, and the invariant culture keeps
        /// the same year-month-day pattern on any machine.
        /// </summary>
        private static string FormatDate(DateTime? date) =>
            date == null || date == DateTime.MinValue ? string.Empty : date.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// Empty text stores the minimum date, which FormatDate shows as empty again; text that
        /// does not parse keeps the loaded date.
        /// </summary>
        private static DateTime ParseDate(string text, DateTime fallback) =>
            string.IsNullOrWhiteSpace(text) ? DateTime.MinValue
            : DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : fallback;

        private void Save()
        {
            if (_data == null)
            {
                return;
            }

            var area = GetCurrent();
            // Disabled until the answer arrives, so a second save cannot start while one is
            // pending.
            _saveButton.interactable = false;
            SetMessage("Saving...");
            _applications.UpdateApplication(_data.ContentId, area, (_, success) =>
            {
                _saveButton.interactable = true;
                if (!success)
                {
                    SetMessage("Failed saving. \nPlease contact support");
                    return;
                }

                // The saved area is the new baseline the rows compare their fields against.
                Show(area);
                // Uses the local clock in the machine's short time format.
                SetMessage($"Saved at: {DateTime.Now.ToShortTimeString()}");
            });
        }

        /// <summary>
        /// Downloads the application template and writes the area as shown (unsaved edits
        /// included) and its included prospects into it.
        /// </summary>
        private void ExportExcelFile()
        {
            var popup = UiManager.Instance.Canvases.MainCanvas.PopupNotification;
            void Failed()
            {
                Debug.LogError($"{nameof(ApplicationAreaDataModal)}: Save file failed: Unable to download template file.");
                popup.SetMessage("Save file failed: Unable to download template file.", MainCanvasUtility.ActionType.None);
            }

            // The area is captured before the downloads, so edits made while they run are not
            // exported.
            var area = GetCurrent();
            var web = SessionManager.Instance.WebClient;
            web.GetAllContentOfType("NodApaProperties", (_, res) =>
            {
                // The template is read from the first NodApaProperties content returned.
                var properties = res.IsNonNullAndSuccess() ? JsonConvert.DeserializeObject<GetMultipleContentModel>(res.DataAsText)?.result : null;
                if (!properties.HasContent())
                {
                    Failed();
                    return;
                }

                web.GetDownloadUrl(Guid.Parse(properties[0].id), ExcelTemplateFileName, 10, (_, res2) =>
                {
                    var url = res2.IsNonNullAndSuccess() ? JsonConvert.DeserializeObject<GetDownloadUrlModel>(res2.DataAsText)?.result : null;
                    if (string.IsNullOrEmpty(url))
                    {
                        Failed();
                        return;
                    }

                    web.GetContentFromUrl(url, (_, res3) =>
                    {
                        if (!res3.IsSuccess)
                        {
                            Failed();
                            return;
                        }

                        // The template bytes are passed as a stream, and ToList passes a copy, so
                        // prospects arriving later do not change this export.
                        _applications.ExportToExcel(new MemoryStream(res3.Data), area, _prospects.ToList(), (success, pathOrMessage) =>
                        {
                            if (!success)
                            {
                                popup.SetMessage($"Save file failed: {pathOrMessage}", MainCanvasUtility.ActionType.None);
                                return;
                            }

                            // On success the second value is the saved file's path, and the
                            // popup's action opens its folder through the shell.
                            var directoryPath = Path.GetDirectoryName(pathOrMessage);
                            popup.SetMessage("File saved successfully", MainCanvasUtility.ActionType.OpenFolder,
                                () => Process.Start(new ProcessStartInfo { FileName = directoryPath, UseShellExecute = true, Verb = "open" }));
                        });
                    });
                });
            });
        }

        private void SetMessage(string message)
        {
            _messageText.text = message;
            // An empty message hides the text object instead of leaving a blank line.
            _messageText.gameObject.SetActive(!string.IsNullOrEmpty(message));
        }

        /// <inheritdoc />
        public override void SetTheme(IUiStyle style)
        {
            _messageText.StyleText(TextType.Regular, style.UiSecondaryFontColor);
            foreach (var input in Inputs)
            {
                input.SetTheme(style);
            }
            _saveButton.StyleSelectable(style);
            _workProgramLayout.SetTheme(style);
            // Only rows that exist now are themed here.
            _participantRows.ForEach(r => r.SetTheme(style));
            _prospectRows.ForEach(r => r.SetTheme(style));
        }
    }
}
