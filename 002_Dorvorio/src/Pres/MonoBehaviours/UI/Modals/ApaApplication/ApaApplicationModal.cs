/*
 * Shows application previews for one chosen company and year, lets the user step the year or pick
 * a company from a licensee dropdown, and exports the shown data into a downloaded Excel template.
 * Init restores the company, the year and the saved priority lists from user preferences, wires
 * the buttons, builds two preview pools for the layout and starts the licensee and template-URL
 * requests. Each time the modal opens, or the company or year changes, the current ApaModel is
 * disposed and a new one is built. The new model's loading and change events drive the loading
 * bar, the no-data text and preference saving. Company and year are read back from the label
 * texts, not kept in separate fields.
 */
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
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Startup;
using Michsky.UI.ModernUIPack;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DateTime = System.DateTime;
using MainCanvasUtility = Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication
{
    public class ApaApplicationModal : ModalBase
    {
        [SerializeField] private TMPro.TMP_Text _companyNameText;
        [SerializeField] private ImageFitter _companyLogo;
        [SerializeField] private Button _editCompanyButton;
        
        [SerializeField] private TMPro.TMP_Text _yearText;
        [SerializeField] private Button _yearDownButton;
        [SerializeField] private Button _yearUpButton;

        [Space]
        [SerializeField] private TMPro.TMP_Text _noDataText;
        [SerializeField] private UIManagerProgressBarLoop _loadingBar;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private ApaApplicationsLayout _applicationsLayout;
        
        [Header("Sprites"), SerializeField] private Sprite _exportSprite;
        [Header("Prefabs"), SerializeField] private Image[] _borders;
        [Header("Prefabs"), SerializeField] private ApaApplicationPreview _applicationPreviewPrefab;
        [SerializeField] private ApaParticipantPreview _participantPreviewPrefab;
        [SerializeField] private ApaProspectPreview _prospectPreviewPrefab;

        private Core.Utils.Pool<ApaParticipantPreview> _participantPool;
        private Core.Utils.Pool<ApaProspectPreview> _prospectPool;

        /// <summary>
        /// True from the start of LoadAvailableLicensees until its callback has run, whether that
        /// request succeeded or not.
        /// </summary>
        private readonly BoolWatchable _isLoadingLicensees = new BoolWatchable();
        /// <summary>
        /// Priority entries keyed by company and year, seeded from saved preferences.
        /// TryReloadApplicationAreas reuses the first entry that matches the current pair or
        /// appends a new one, so edits survive switching back and forth within a session.
        /// </summary>
        private readonly List<ApplicationPriorityPreferences> _priorities = new();

        private string[] _availableCompanies;
        private string _excelTemplateUrl;
        private bool _allowEditing;

        /// <summary>
        /// Model for the company and year on screen. It is null when the pair is invalid or nothing
        /// has loaded yet, and it is disposed and replaced on every reload.
        /// </summary>
        private ApaModel _apaModel;
        private IApplicationManager _applicationMan;
        
        /// <summary>
        /// Logo download for the latest successful logo-URL lookup, kept so the next lookup can
        /// dispose it before starting its own.
        /// </summary>
        private UrlSprite _currentLogoUrlSprite;
        /// <summary>
        /// Set by DirtyApplicationPriority; while it is true, the delayed priority refresh also
        /// saves preferences.
        /// </summary>
        private bool _savePreferencesOnApplicationPriority;

        public override string ModalHeader => "APA Application";
        public override Vector2 ModalSize => new Vector2(420, 480);
        public override RectTransform ClosingTarget => MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Edit");

        /// <summary>
        /// The option list is rebuilt each time Options is read, so the export entry's interactable
        /// state is _canExport at that moment. That value becomes true only after GetApaProperties
        /// obtains a template URL.
        /// </summary>
        public override IMenuRow[] Options => GetOptions().ToArray<IMenuRow>();

        private IEnumerable<IMenuRow> GetOptions()
        {
            yield return new LabeledAction("Export Excel", _exportSprite, ExportExcelFile) { IsInteractable = _canExport };
        }
        
        private string CurrentCompany => _companyNameText.text;
        /// <summary>
        /// Gives -1 for an empty label; int.Parse throws if the label holds text that is not a
        /// number.
        /// </summary>
        private int CurrentYear => _yearText.text.IsNullOrEmpty() ? -1 : int.Parse(_yearText.text);
        
        public override void Init()
        {
            _applicationMan = DataManagerFactory.GetApplicationManager();
            
            // Saved priorities are copied in so that lookups in TryReloadApplicationAreas find
            // entries from earlier sessions.
            var preferences = ApplicationSettings.UserPreferences.ApaPreferences;
            if (preferences is { ApplicationPriority: not null })
                _priorities.AddRange(preferences.ApplicationPriority);
            
            // Without saved preferences, the company falls back to the signed-in user's tenant
            // name and the year to today's calendar year.
            var company = preferences?.Company ?? SessionManager.Instance.CurrentUserTenantName;
            var year = preferences?.Year ?? DateTime.Today.Year;
            
            _companyNameText.text = company;
            _yearText.text = $"{year}";
            // A saved company may not be the user's own, so its logo is looked up by name;
            // otherwise the session's logo is used directly.
            if (preferences != null)
                ReloadLogo();
            else
                _companyLogo.Sprite = SessionManager.Instance.CompanyLogo;
            
            _yearDownButton.onClick.AddListener(() => ChangeYear(-1));
            _yearUpButton.onClick.AddListener(() => ChangeYear(1));

            // Previews are created under the scroll content. One pool callback does nothing and
            // the other only deactivates the GameObject. Prospect previews also run BaseInit once,
            // when they are created.
            _participantPool = new Core.Utils.Pool<ApaParticipantPreview>(
                () => Instantiate(_participantPreviewPrefab, _scrollRect.content),
                _ => {},
                i => i.gameObject.SetActive(false)
                );
            _prospectPool = new Core.Utils.Pool<ApaProspectPreview>(
                () => Instantiate(_prospectPreviewPrefab, _scrollRect.content).BaseInit(),
                _ => {},
                i => i.gameObject.SetActive(false)
                );
            // The layout receives both pools here; the applications collection it should show is
            // supplied later, by Init in TryReloadApplicationAreas.
            _applicationsLayout.InitBase(_participantPool, _prospectPool);
            // Both calls start web requests whose callbacks fill in the dropdown trigger and the
            // export state later.
            LoadAvailableLicensees();
            GetApaProperties();

            // Applications are not loaded in Init. Each time IsOpen turns true, a model for the
            // current company and year is built.
            IsOpen.OnTrue += TryReloadApplicationAreas;
            // With no model yet, this shows the no-data text and hides the loading bar.
            RefreshUi();
        }

        public override void SetTheme(IUiStyle style)
        {
            _scrollRect.StyleScrollRect(style);
            _applicationsLayout.SetTheme(style);
            
            _companyNameText.StyleTextKeepSize();
            _yearText.StyleTextKeepSize();
            _editCompanyButton.StyleButton(style, SelectableStyle.Icon);
            _yearUpButton.StyleButton(style, SelectableStyle.Icon);
            _yearDownButton.StyleButton(style, SelectableStyle.Icon);
            _noDataText.StyleText(TextType.Regular);
            _noDataText.SetAlpha(.5f);
            
            _borders.StyleBorders(style, style.UiMedium);
        }
        
        /// <summary>
        /// Disables export, then fetches content of type NodApaProperties, takes the first result's
        /// id and requests a download URL for companyinformation.xlsx. Export is enabled and the
        /// URL stored only when both requests succeed and both responses deserialize to non-null.
        /// Only a failure of the second request is logged.
        /// </summary>
        private void GetApaProperties()
        {
            SetCanExport(false);
            SessionManager.Instance.WebClient.GetAllContentOfType("NodApaProperties", (_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    var result = JsonConvert.DeserializeObject<GetMultipleContentModel>(res.DataAsText);
                    if (result != null)
                    {
                        var contentId = Guid.Parse(result.result[0].id);
                        var fileName = "companyinformation.xlsx";

                        SessionManager.Instance.WebClient.GetDownloadUrl(contentId, fileName, 10,
                            (_, res2) =>
                            {
                                if (res2.IsNonNullAndSuccess())
                                {
                                    var urlResult = JsonConvert.DeserializeObject<GetDownloadUrlModel>(res2.DataAsText);
                                    if (urlResult != null)
                                    {
                                        SetCanExport(true);
                                        _excelTemplateUrl = urlResult.result;
                                    }
                                }
                                else
                                {
                                    Debug.LogError(res2.FormatMessage());
                                }
                            });
                    }
                }
            });
        }
        
        
        /// <summary>
        /// The licensee array is stored even when the request fails. Only on success does the
        /// company button get a trigger that opens the shared dropdown popup.
        /// </summary>
        private void LoadAvailableLicensees()
        {
            _isLoadingLicensees.Value = true;
            ApplicationAreaDataModal.GetCurrentLicenseLicensees((licensees, success) =>
            {
                _availableCompanies = licensees;
                
                if (success)
                {
                    var companyOptions = ParticipantLinePrefab.GetCompanyColorPairs(_availableCompanies, false);

                    var popup = UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<DropdownPopup>();
                    // When triggered, the popup lists the licensees with the current label
                    // preselected, and a choice goes to SetCompany.
                    popup.AddTrigger(_editCompanyButton.EnsureComponent<EventTrigger>(), () =>
                    {
                        popup.SmartPositionOnUpdate = true;
                        popup.InitDropdown("Companies", companyOptions, _companyNameText.text);
                        popup.OnChanged = SetCompany;
                    });
                }

                _isLoadingLicensees.Value = false;
            });
        }

        /// <summary>
        /// The label is set first because SavePreferences, TryReloadApplicationAreas and ReloadLogo
        /// all read the company from it. SavePreferences runs before the reload, so its loading
        /// check applies to the previous model; if that model is still loading, the new company is
        /// not saved here.
        /// </summary>
        private void SetCompany(string company)
        {
            _companyNameText.text = company;
            SavePreferences();
            TryReloadApplicationAreas();
            ReloadLogo();
        }

        /// <summary>
        /// Hides the logo and resolves the logo URL for the company captured at call time.
        /// </summary>
        private void ReloadLogo()
        {
            _companyLogo.gameObject.SetActive(false);
            var company = CurrentCompany;
            SessionManager.Instance.WebClient.GetCompanyLogoUrl(company, (success, url) =>
            {
                // A reply that arrives after the company changed, or a failed lookup, is dropped,
                // so a slow answer for an earlier selection cannot replace the current logo.
                if (CurrentCompany != company) return;
                if (!success) return;
                    
                // The previous download is disposed before a new one starts. The logo stays hidden
                // if the downloaded sprite is null.
                _currentLogoUrlSprite?.Dispose();
                _currentLogoUrlSprite = new UrlSprite(url);
                _currentLogoUrlSprite.DownloadType = UrlSprite.LoadType.Content;
                _currentLogoUrlSprite.GetSprite(sprite =>
                {
                    _companyLogo.Sprite = sprite;
                    _companyLogo.gameObject.SetActive(sprite != null);
                }, Popups.Resolution.Medium);
            });
        }
        
        /// <summary>
        /// Example: with label 2024 and addYear -1, the label becomes 2023 and that year loads. No
        /// bound is applied here: going from 2 to 1 leaves TryReloadApplicationAreas without a
        /// model, because it requires a year above 1.
        /// </summary>
        private void ChangeYear(int addYear)
        {
            var year = int.Parse(_yearText.text) + addYear;
            _yearText.text = $"{year}";
            SavePreferences();
            TryReloadApplicationAreas();
        }

        /// <summary>
        /// The old model is always disposed first. A new one is built only for a non-empty company
        /// and a year above 1; otherwise the no-data state is shown.
        /// </summary>
        private void TryReloadApplicationAreas()
        {
            var company = _companyNameText.text;
            var year = !_yearText.text.IsNullOrEmpty() ? int.Parse(_yearText.text) : -1;
            
            _apaModel?.Dispose();
            _apaModel = null;
            if (!string.IsNullOrEmpty(company) && year > 1)
            {
                // If no entry exists for this pair, a new one is appended so that later priority
                // edits have a place to live; SavePreferences writes it only once it has content.
                var priority = _priorities.FirstOrDefault(p => p.Company == company && p.Year == year);
                if (priority == null)
                {
                    priority = new ApplicationPriorityPreferences(company, year);
                    _priorities.Add(priority);
                }
                
                _apaModel = new ApaModel(company, year, priority);
                // Loading changes toggle the bar, finishing a load refreshes the visible state,
                // any application change schedules a delayed priority refresh and save, and
                // applied priorities are saved at once.
                _apaModel.IsLoading.OnChanged += RefreshIsLoading;
                _apaModel.IsLoading.OnFalse += RefreshUi;
                _apaModel.Applications.OnAnyChange += DirtyApplicationPriority;
                _apaModel.OnPriorityApplied += SavePreferences;

                // Points the layout at the new model's applications so the previews follow that
                // collection.
                _applicationsLayout.Init(_apaModel.Applications);
            }
            RefreshUi();
        }
        
        private void RefreshUi()
        {
            // The no-data text depends only on whether a model exists, not on how many
            // applications it returned.
            var hasData = _apaModel != null;
            _noDataText.gameObject.SetActive(!hasData);
            RefreshIsLoading(_apaModel?.IsLoading ?? false);
        }
        
        private void RefreshIsLoading(bool isLoading)
        {
            _loadingBar.gameObject.SetActive(isLoading);
        }

        /// <summary>
        /// Marks preferences to be saved and schedules a callback under a fixed timer id with a 0.5
        /// second delay. The callback refreshes the priority display of every preview in the
        /// layout, then saves.
        /// </summary>
        private void DirtyApplicationPriority()
        {
            _savePreferencesOnApplicationPriority = true;
            InputHandler.Instance.CallTimerId("ApaApplication-RefreshApplicationPriority",
                .5f, () =>
                {
                    foreach (var preview in _applicationsLayout.LayoutUiItems)
                        preview.RefreshPriority();

                    if (_savePreferencesOnApplicationPriority)
                        SavePreferences();
                });
        }
        
        /// <summary>
        /// Read only when GetOptions builds the export entry.
        /// </summary>
        private bool _canExport;

        private void SetCanExport(bool canExport)
        {
            _canExport = canExport;
        }

        /// <summary>
        /// Repeats the content lookup and download-URL request, downloads the template bytes into a
        /// MemoryStream and passes them with the current model to the application manager. The
        /// manager reports either the saved file path or an error message. A failure at any step
        /// before the export logs an error and shows the same notification that the template
        /// download failed; an empty URL also counts as a failure.
        /// </summary>
        private void ExportExcelFile()
        {
            SessionManager.Instance.WebClient.GetAllContentOfType("NodApaProperties", (_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    var result = JsonConvert.DeserializeObject<GetMultipleContentModel>(res.DataAsText);
                    if (result != null)
                    {
                        var contentId = Guid.Parse(result.result[0].id);
                        var fileName = "companyinformation.xlsx";

                        SessionManager.Instance.WebClient.GetDownloadUrl(contentId, fileName, 10,
                            (_, res2) =>
                            {
                                if (res2.IsNonNullAndSuccess())
                                {
                                    var result = JsonConvert.DeserializeObject<GetDownloadUrlModel>(res2.DataAsText);
                                    if (result != null)
                                    {
                                        _excelTemplateUrl = result.result;
                                        if (!string.IsNullOrEmpty(_excelTemplateUrl))
                                        {
                                            SessionManager.Instance.WebClient.GetContentFromUrl(_excelTemplateUrl, (_, res3) =>
                                            {
                                                
                                                if (res3.IsSuccess)
                                                {
                                                    var excelStreamTemplate = new MemoryStream(res3.Data);

                                                    // The template has already been downloaded at this
                                                    // point. Without a model that has data, the export
                                                    // stops here and no notification is shown.
                                                    if (_apaModel == null || !_apaModel.HasData) return;
                                                    _applicationMan.ExportCompanyInfoToExcel(excelStreamTemplate, _apaModel, (success, pathOrMessage) =>
                                                    {
                                                        if (success)
                                                        {
                                                            // On success, the notification offers an OpenFolder
                                                            // action that opens the saved file's directory
                                                            // through the operating system shell. If the path
                                                            // has no directory part, no notification is shown.
                                                            var directoryPath = Path.GetDirectoryName(pathOrMessage);
                                                            if (directoryPath != null)
                                                            {
                                                                UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage("File saved successfully",
                                                                    MainCanvasUtility.ActionType.OpenFolder, () =>
                                                                    {
                                                                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                                                                        {
                                                                            FileName = directoryPath,
                                                                            UseShellExecute = true,
                                                                            Verb = "open"
                                                                        });
                                                                    });
                                                                return; 
                                                            }
                                                        }
                                                        else
                                                        {
                                                            UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Save file failed: {pathOrMessage}",
                                                                MainCanvasUtility.ActionType.None);
                                                        }
                                                    });
                                                }
                                                else
                                                {
                                                    Debug.LogError("ApaApplicationModal: Save file failed: Unable to download template file.");
                                                    UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Save file failed: Unable to download template file.",
                                                        MainCanvasUtility.ActionType.None);
                                                }
                                            });
                                        }
                                        else
                                        {
                                            Debug.LogError("ApaApplicationModal: Save file failed: Unable to download template file.");
                                            UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Save file failed: Unable to download template file.",
                                                MainCanvasUtility.ActionType.None);
                                        }
                                    }
                                    else
                                    {
                                        Debug.LogError("ApaApplicationModal: Save file failed: Unable to download template file.");
                                        UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Save file failed: Unable to download template file.",
                                            MainCanvasUtility.ActionType.None);
                                    }
                                    
                                }
                                else
                                {
                                    Debug.LogError("ApaApplicationModal: Save file failed: Unable to download template file.");
                                    UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Save file failed: Unable to download template file.",
                                        MainCanvasUtility.ActionType.None);
                                }
                                
                            });
                    }
                }
            });
        }
        
        /// <summary>
        /// Does nothing when there is no model or it is still loading.
        /// </summary>
        private void SavePreferences()
        {
            if (_apaModel == null || _apaModel.IsLoading) return;
            // Only entries whose ApplicationPriority has content are written. The whole
            // ApaPreferences value is replaced and takes the company and year from the labels; an
            // empty year label is stored as -1.
            var priorities = _priorities.Where(p => p.ApplicationPriority.HasContent()).ToArray();
            var preferences = new ApaModalPreferences(CurrentCompany, CurrentYear, priorities);
            ApplicationSettings.UserPreferences.ApaPreferences = preferences;
        }
        
        /// <summary>
        /// While a dropdown popup is visible, a click outside does not close the modal, so choosing
        /// an item in the company list does not dismiss it.
        /// </summary>
        public override bool CloseOnClickOutside()
        {
            var popup = UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopupNullable<DropdownPopup>();
            return popup == null || !popup.IsVisible;
        }
    }
}
