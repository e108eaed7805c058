/*
 * Runs a modal where the user picks a data type, builds filter rows from the advanced filter
 * attributes held by FilterManager, has the query checked by the server, and then saves it as a
 * new filter or updates an existing one. Init connects FilterRowServices row changes to
 * ValidateFilterQuery and then loads the attributes, either from the FilterManager cache or by
 * request. GotAttributeFromCloud fills the data type map and raises _dataTypeAvailable, and its
 * handler GetDataType fills the data type dropdown. Choosing a type clears the UI, collects the
 * matching attributes and builds _model together with an AttributeListService. Each validation
 * request carries an id, so only the newest reply updates the UI. Opening or closing the modal
 * resets _edittMdel and clears everything.
 */
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.API.Filter;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Panels;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.CustomFilterPanel;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Filters;
using Dorvorio.Startup;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.Utilities;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor
{
    public class AdvancedFilterModal : ModalBase
    {
        public AdvancedFilterModalContent AdvanceFilterContent;
        public FilterRowServices FilterRowServices;
        /// <summary>
        /// Maps each FilterContentType to its FilterDataType. It is filled once in
        /// GotAttributeFromCloud, and when a content type repeats, the first data type wins. Its
        /// values can repeat, so AddAvailableDataTypes removes duplicates.
        /// </summary>
        private readonly Dictionary<string, string> _availableDatasource = new();

        /// <summary>
        /// Holds distinct data type names in sorted order. Dropdown index i maps to element i - 1,
        /// because index 0 is the placeholder option.
        /// </summary>
        private List<string> _availableDataType = new();
        /// <summary>
        /// Holds at most one entry at a time. GetAttributes rebuilds it for the chosen type, and
        /// GetSource reads it.
        /// </summary>
        private List<FilterDataSource> _availableDatasourceContent = new();
        private bool _showQuery;


        /// <summary>
        /// Set by the validation callbacks; the create and edit buttons are interactable only while
        /// it is true.
        /// </summary>
        private bool _validFilter;

        private AttributeListService _attributeListService;
        public bool IsInEditMode { get; set; }
        /// <summary>
        /// The working filter that Create and Update save. Clear sets it to null, and
        /// InitializeFilterModel rebuilds it.
        /// </summary>
        private FilterSpecs _model { get; set; }
        /// <summary>
        /// The filter passed to OpenAndEditFilter. A non-null value makes InitializeFilterModel
        /// take the edit branch.
        /// </summary>
        private FilterSpecs _edittMdel { get; set; }
        private DataType _selectedDataType;

        private FilterAttributes[] AllAttributes { get; set; }

        /// <summary>
        /// Increases once per validation request. HandleFilterValidationResponse compares a reply's
        /// id with this value to drop stale replies.
        /// </summary>
        private int _latestRequestId = 0;

        public override Vector2 ModalSize { get; } = new(850, 550);

        public override string ModalHeader => "Filter editor";
        public override RectTransform ClosingTarget => MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Edit");

        private bool HasValue => FilterManager.Instance.AdvancedFilterAttributes.HasContent();
        private bool HasError => FilterManager.Instance.FilterAttributeError.Value;

        /// <summary>
        /// Raised by GotAttributeFromCloud with the data type names. GetDataType is its only
        /// subscriber, and it unsubscribes after the first delivery.
        /// </summary>
        private event System.Action<string[]> _dataTypeAvailable;

        public override void Init()
        {
            // Row services must exist before the UI is built, because the row change event below
            // is what starts validation.
            FilterRowServices = new FilterRowServices(AdvanceFilterContent.FilterParameterPrefab, AdvanceFilterContent._filterContent, IsInEditMode);
            FilterRowServices.OnFilterRowParentUpdated += ValidateFilterQuery;
            InitializeUIElements();
            HandleFilterAttributes();
            InitializeTabbing();
            // The edit target is dropped whenever IsOpen changes, so the next open starts in
            // create mode unless OpenAndEditFilter sets it again.
            IsOpen.OnValueChanged += () =>
            {
                _edittMdel = null;
                Clear();
            };
        }

        public override void SetTheme(IUiStyle style)
        {
            AdvanceFilterContent.SetTheme(style);
        }

        private void InitializeDropdown()
        {
            SetLoading(false);

            AdvanceFilterContent._dataTypeDropdown.gameObject.SetActive(true);
            // Union keeps the placeholder at index 0 and drops any duplicate names, so dropdown
            // index k matches _availableDataType[k - 1].
            AdvanceFilterContent._dataTypeDropdown.SearchableDropdown.SetOptions(new[] { "-- data type --" }.Union(_availableDataType), 0);
            AdvanceFilterContent._dataTypeDropdown.SearchableDropdown.OnValueChanged += HandleDropdownValueChanged;
        }

        private void SetLoading(bool loading)
        {
            AdvanceFilterContent.LoadingIndicator.gameObject.SetActive(loading);
            // The loading indicator and the error message are switched together, so calling with
            // false hides both.
            AdvanceFilterContent.ErrorMessage.gameObject.SetActive(loading);
        }

        private void InitializeUIElements()
        {
            AdvanceFilterContent._dataTypeDropdown.gameObject.SetActive(false);
            AdvanceFilterContent._contentTypeDropdown.gameObject.SetActive(false);

            IsInEditMode = false;
            // The spinner stays visible until FilterManager holds cached attributes.
            AdvanceFilterContent.LoadingIndicator.gameObject.SetActive(!HasValue);
        }

        private void ShowErrorMessage()
        {
            AdvanceFilterContent.ErrorMessage.gameObject.SetActive(true);
            AdvanceFilterContent.LoadingIndicator.gameObject.SetActive(false);
            AdvanceFilterContent.ErrorMessage.text = "Could not load filter. Try contacting support";
        }

        /// <summary>
        /// InitializeFilterModel must run before the AttributeListService is created, since the
        /// service receives _model at construction. Calling them in the other order would hand the
        /// service a null or stale model.
        /// </summary>
        private void PrepareAttributeSetting(List<FilterAttributes> attr)
        {
            HideAttributeTypeDropdownAndAddButton();
            EnableCreateFilterUi();
            SetupRestartButton();
            InitializeFilterModel();
            _attributeListService = new AttributeListService(this, _model);
            GenerateAttributePrefab(attr);
        }

        private void GenerateAttributePrefab(List<FilterAttributes> attr)
        {
            SetLayout(attr);
        }

        private void SetLayout(IEnumerable<FilterAttributes> attr)
        {
            SetLayout(attr.ToArray());
        }


        /// <summary>
        /// Keeps the last attribute set in AllAttributes and has the service build one list item
        /// for each attribute.
        /// </summary>
        private void SetLayout(params FilterAttributes[] attr)
        {
            AllAttributes = attr;
            _attributeListService.GenerateAttributeList(AllAttributes);
        }

        private void HideAttributeTypeDropdownAndAddButton()
        {
            AdvanceFilterContent._attributeTypeDropdown.gameObject.SetActive(false);
            AdvanceFilterContent._addAttributeButton.gameObject.SetActive(false);
        }

        private void SetupRestartButton()
        {
            AdvanceFilterContent._restartButton.gameObject.SetActive(true);
            AdvanceFilterContent._restartButton.onClick.AddListener(Restart);
        }

        private void UpdateCreateButtonTextAndIcon()
        {
            if (_validFilter)
            {
                AdvanceFilterContent._createButtonLabel.text = "Create";
                AdvanceFilterContent._createButtonIcon.sprite = LocalApplicationSettings.UiIcons.SaveToCloud;
                AdvanceFilterContent._createButton.interactable = true;
            }
            else
            {
                AdvanceFilterContent._createButtonLabel.text = "Create";
                AdvanceFilterContent._createButtonIcon.sprite = LocalApplicationSettings.UiIcons.SaveToCloud;
                AdvanceFilterContent._createButton.interactable = false;
            }
        }

        private void UpdateEditButtonTextAndIcon()
        {
            if (_validFilter)
            {
                AdvanceFilterContent._EditButtonLabel.text = "Update";
                AdvanceFilterContent._EditButtonIcon.sprite = LocalApplicationSettings.UiIcons.Edit;
                AdvanceFilterContent._EditButton.interactable = true;
            }
            else
            {
                AdvanceFilterContent._EditButtonLabel.text = "Update";
                AdvanceFilterContent._EditButtonIcon.sprite = LocalApplicationSettings.UiIcons.Edit;
                AdvanceFilterContent._EditButton.interactable = false;
            }

        }

        private void EnableCreateFilterUi()
        {
            AdvanceFilterContent._filterContainer.gameObject.SetActive(true);
            AdvanceFilterContent._nameInput.gameObject.SetActive(true);
            AdvanceFilterContent._filterDescriptionInput.gameObject.SetActive(true);
            AdvanceFilterContent._createButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// View-only mode dims the filter group to 56% opacity and blocks input to it. The
        /// attribute list viewport gets a CanvasGroup that blocks raycasts, and one is added when
        /// none exists.
        /// </summary>
        private void RefreshFilterCanvasGroup(bool isViewOnly)
        {
            AdvanceFilterContent._filterCanvasGroup.interactable = !isViewOnly;
            AdvanceFilterContent._filterCanvasGroup.blocksRaycasts = !isViewOnly;
            AdvanceFilterContent._filterCanvasGroup.alpha = isViewOnly ? 0.56f : 1f;

            if (AdvanceFilterContent.AttributeItemScrollRect.viewport != null)
            {
                CanvasGroup viewportCanvasGroup = AdvanceFilterContent.AttributeItemScrollRect.viewport.GetComponent<CanvasGroup>();
                if (viewportCanvasGroup != null)
                {
                    viewportCanvasGroup.blocksRaycasts = true;
                }
                else
                {
                    viewportCanvasGroup = AdvanceFilterContent.AttributeItemScrollRect.viewport.gameObject.AddComponent<CanvasGroup>();
                    viewportCanvasGroup.blocksRaycasts = true;
                }
            }
        }

        /// <summary>
        /// Handler for _dataTypeAvailable. It merges the names, builds the dropdown, resets the
        /// validation state and connects Create, then disables Create because _validFilter is now
        /// false.
        /// </summary>
        private void GetDataType(string[] availableDataType)
        {
            AddAvailableDataTypes(availableDataType);
            InitializeDropdown();
            _showQuery = false;
            _validFilter = false;
            AdvanceFilterContent._filterValidationText.text = string.Empty;
            AdvanceFilterContent._createButton.onClick.AddListener(CreateAndSaveFilter);
            UpdateCreateButtonTextAndIcon();
        }

        /// <summary>
        /// Adds only names not yet present, then sorts. For example, an existing [B] merged with
        /// [C, A, B] gives [A, B, C].
        /// </summary>
        private void AddAvailableDataTypes(string[] availableDataType)
        {
            foreach (var dataType in availableDataType)
            {
                if (!_availableDataType.Contains(dataType))
                {
                    _availableDataType.Add(dataType);
                }
            }

            _availableDataType.Sort();
        }

        /// <summary>
        /// Index 0 is the placeholder and simply clears the modal. Any other index selects a data
        /// type; for example, index 2 selects _availableDataType[1].
        /// </summary>
        private void HandleDropdownValueChanged(int index)
        {
            if (index == 0)
            {
                Clear();
                return;
            }
            SetContentType(_availableDataType[index - 1]);
        }

        private void SetContentType(string dataType)
        {
            // Clearing first removes the previous type's rows and model. An invalid name or a type
            // with no attributes therefore leaves an empty UI.
            Clear();

            if (!IsValidDataType(dataType))
                return;

            var attributes = GetAttributes(dataType);
            if (attributes.Count == 0)
                return;

            PrepareAttributeSetting(attributes);
        }

        /// <summary>
        /// Sets _selectedDataType as a side effect, even when the result is DataType.None.
        /// </summary>
        private bool IsValidDataType(string dataType)
        {
            _selectedDataType = dataType.GetDataType();
            return _selectedDataType != DataType.None;
        }

        /// <summary>
        /// A new filter gets a fresh Guid and the selected type. An edit copies every field of
        /// _edittMdel, with a new FilterQueries list so that adding or removing rows does not
        /// change the list of the opened filter. The name is then locked, and only the description
        /// stays editable.
        /// </summary>
        private void InitializeFilterModel()
        {
            if (_edittMdel == null)
            {
                IsInEditMode = false;
                _model = new FilterSpecs(System.Guid.NewGuid(), _selectedDataType);
            }
            else
            {
                IsInEditMode = true;
                _model = new FilterSpecs(_edittMdel.ContentType, _edittMdel.ContentId, _edittMdel.Name, _edittMdel.Description, _edittMdel.DataType, _edittMdel.ContentTypes, _edittMdel.AuditInfo)
                {
                    FilterQueries = new List<FilterQuery>(_edittMdel.FilterQueries)
                };

                AdvanceFilterContent._nameInput.InputFieldTmp.text = _model.Name;
                AdvanceFilterContent._nameInput.InputFieldTmp.interactable = false;
                AdvanceFilterContent._filterDescriptionInput.InputFieldTmp.text = _model.Description;
            }

            // Only one of Create or Update is visible, depending on the mode chosen above.
            AdvanceFilterContent._createButton.gameObject.SetActive(!IsInEditMode);
            AdvanceFilterContent._EditButton.gameObject.SetActive(IsInEditMode);
        }

        private void HandleFilterAttributes()
        {
            // Subscribes before checking the cache, so a reply arriving later is still handled.
            // The cached path calls GotAttributeFromCloud directly, and that call unsubscribes it
            // again.
            _dataTypeAvailable += GetDataType;
            FilterManager.Instance.OnAvailableFilterAttribute += GotAttributeFromCloud;

            if (!HasError && HasValue)
            {
                HandleExistingAttributes();
            }
            else
            {
                HandleMissingAttributes();
            }
        }

        /// <summary>
        /// Clear runs after the dropdown is filled, leaving only the data type dropdown visible
        /// until the user picks a type.
        /// </summary>
        private void HandleExistingAttributes()
        {
            SetLoading(false);
            GotAttributeFromCloud(FilterManager.Instance.AdvancedFilterAttributes);
            Clear();
        }

        /// <summary>
        /// Starts the cloud request; OnAvailableFilterAttribute then delivers the result to
        /// GotAttributeFromCloud. The spinner or error message shown here reflects the manager's
        /// state at the time of the call.
        /// </summary>
        private void HandleMissingAttributes()
        {
            FilterManager.Instance.GetAdvancedFilterAttributesFromCloud();

            if (!HasValue)
            {
                AdvanceFilterContent.LoadingIndicator.gameObject.SetActive(true);
            }

            if (HasError)
            {
                ShowErrorMessage();
            }
        }

        private void InitializeTabbing()
        {
        }

        /// <summary>
        /// Returns null when no data source entry matches the selected type, such as before any
        /// type has been chosen.
        /// </summary>
        public string[] GetSource()
        {
            return _availableDatasourceContent.FirstOrDefault(x => x.DataType == _selectedDataType)?.Source.ToArray();
        }

        private void CreateAndSaveFilter()
        {
            // The description is stored before the name check, so a rejected save still keeps the
            // typed description on _model.
            _model.Description = AdvanceFilterContent._filterDescriptionInput.InputFieldTmp.text;

            if (!FilterNameIsSetSuccessfully())
                return;

            FilterManager.Instance.SaveAndAddFilter(_model);
            MainPanels.GetPanel<CustomFilterPanel>();

            AdvanceFilterContent._filterValidationText.color = AdvanceFilterContent.MessageColorSuccess;
            // The success message adds a note when the filter's data type has no loaded content,
            // because the filter would match nothing until that data is loaded.
            if(Singleton<ContentManager>.Instance.TryGetDataTypeContent(_model.DataType, out var dataTypeContent)==false){
                AdvanceFilterContent._filterValidationText.text = $"Filter created successfully. Note: you need to load {_model.DataType} data in order to use the filter";
            }else{
                AdvanceFilterContent._filterValidationText.text = "Filter created successfully";
            }

            AdvanceFilterContent._nameInput.InputFieldTmp.text = "";
            AdvanceFilterContent._filterDescriptionInput.InputFieldTmp.text = "";

            // After saving, _model is replaced by a copy with a new Guid, the same data type and a
            // new list of the same queries. Another Create therefore saves a separate filter
            // rather than the one just stored.
            var currentFilter= _model;
            _model = new FilterSpecs(System.Guid.NewGuid(), currentFilter.DataType)
            {
                FilterQueries = new List<FilterQuery>(currentFilter.FilterQueries)
            };
            
        }

        /// <summary>
        /// A name that is empty or only whitespace blocks the save and shows a warning. Otherwise
        /// the name is written to _model.
        /// </summary>
        private bool FilterNameIsSetSuccessfully()
        {
            if (!AdvanceFilterContent._nameInput.InputFieldTmp.text.IsNullOrWhitespace())
            {
                _model.Name = AdvanceFilterContent._nameInput.InputFieldTmp.text;
                return true;
            }

            AdvanceFilterContent._filterValidationText.color = AdvanceFilterContent.MessageColorWarning;
            AdvanceFilterContent._filterValidationText.text = "Filter name is required";
            return false;

        }

        private void ValidateFilterQuery(QueryParameterDto[] query)
        {
            // Only a query with more than one parameter is sent. A single parameter counts as no
            // filter and disables the visible action button.
            if (query.Length > 1)
            {
                PrepareForValidation();
                var filter = new SearchFilterDto(query.ToArray());

                var filters = JsonConvert.SerializeObject(filter.QueryParametersDto.ToArray());
                // Each request captures its own id, and the response handler compares it with the
                // latest id.
                var requestId = ++_latestRequestId;

                SessionManager.Instance.WebClient.GenericFilter(filter.QueryParametersDto.ToArray(), (req, res) => HandleFilterValidationResponse(req, res, requestId));
            }
            else
            {
                HandleNoFilterSelected();
            }
        }

        private void PrepareForValidation()
        {
            AdvanceFilterContent._filterValidationText.color = AdvanceFilterContent.MessageColorIdle;
            AdvanceFilterContent._filterValidationText.text = "Checking filter validity...";
        }

        private void HandleFilterValidationResponse(HTTPRequest request, HTTPResponse response, int requestId)
        {
            // Drops replies from older requests. If requests 2 and 3 are both pending, only the
            // reply to 3 changes the UI.
            if (requestId != _latestRequestId)
            {
                return;
            }

            // A missing or failed response marks the filter invalid. A successful response that
            // deserializes to null leaves the "Checking filter validity..." text in place.
            if (response != null && response.IsSuccess)
            {
                var result = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(response.DataAsText);

                if (result != null)
                {
                    HandleSuccessfulResponse(result);
                }
            }
            else
            {
                RefreshFilterValidationUi(false, "Filter is invalid");
            }
        }

        private void HandleSuccessfulResponse(GetCosmosItemsAsStringModel model)
        {
            // The result field holds a JSON array of items, which is parsed into tokens for
            // matching.
            var objects = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JToken[]>(model.result.ToString());

            // _model is null when Clear ran while the request was pending, so the reply is
            // ignored.
            if (_model == null)
            {
                return;
            }


            if (_model.FilterQueries.Count > 1)
            {
                HandleFilterMatches(objects);
            }
            else
            {
                RefreshFilterValidationUi(false, "No filter selected");
            }

            // Runs after either branch above, so the buttons are refreshed with _validFilter set
            // to true.
            _validFilter = true;
            UpdateButtonTextAndIcon();
        }

        /// <summary>
        /// Counts the loaded map objects whose ContentId appears among the returned ids, skipping
        /// entries that are not valid Guids. For example, 40 returned ids with 12 loaded matches
        /// gives "12 ... found ... (out of 40 in the database)". If no content is loaded for the
        /// selected type, the count stays 0 and the zero-match warning appears.
        /// </summary>
        private void HandleFilterMatches(Newtonsoft.Json.Linq.JToken[] objects)
        {
            var totalMatches = 0;
            var totalObjectsInDatabase = objects.Length;
            if (Singleton<ContentManager>.Instance.TryGetDataTypeContent(_selectedDataType, out var dataTypeContent))
            {
                var objectGuids = objects.Select(o => o.Value<string>())
                    .Where(x => System.Guid.TryParse(x, out _))
                    .Select(System.Guid.Parse)
                    .ToHashSet();
                totalMatches = dataTypeContent.MapObjects.Count(m => objectGuids.Contains(m.ContentId));
            }

            if (totalMatches == 0)
            {
                RefreshFilterValidationUi(false, $"Filter is valid, but finds zero {_selectedDataType.Name(false, 1)} matches in the loaded data sources (out of {totalObjectsInDatabase} in the database).");
            }
            else
            {
                RefreshFilterValidationUi(true, $"Filter is valid: {totalMatches} {_selectedDataType.Name(false, totalMatches)} found in the loaded data sources (out of {totalObjectsInDatabase} in the database).");
            }
            
        }


        /// <summary>
        /// Updates whichever of Create or Update is active; if neither is active, nothing changes.
        /// </summary>
        private void UpdateButtonTextAndIcon()
        {
            if (AdvanceFilterContent._createButton.isActiveAndEnabled)
            {
                UpdateCreateButtonTextAndIcon();
            }
            else if (AdvanceFilterContent._EditButton.isActiveAndEnabled)
            {
                UpdateEditButtonTextAndIcon();
            }
        }

        private void HandleNoFilterSelected()
        {
            AdvanceFilterContent._filterValidationText.text = "No filter selected";

            if (AdvanceFilterContent._createButton.isActiveAndEnabled)
            {
                AdvanceFilterContent._createButton.interactable = false;
            }
            else if (AdvanceFilterContent._EditButton.isActiveAndEnabled)
            {
                AdvanceFilterContent._EditButton.interactable = false;
            }
        }

        /// <summary>
        /// Sets the message colour, the text and _validFilter together. It does not refresh the
        /// buttons by itself.
        /// </summary>
        private void RefreshFilterValidationUi(bool isValid, string validationText)
        {
            if (isValid)
            {
                AdvanceFilterContent._filterValidationText.color = AdvanceFilterContent.MessageColorSuccess;
                AdvanceFilterContent._filterValidationText.text = validationText;
                _validFilter = true;
            }
            else
            {
                AdvanceFilterContent._filterValidationText.color = AdvanceFilterContent.MessageColorWarning;
                AdvanceFilterContent._filterValidationText.text = validationText;
                _validFilter = false;
            }
        }

        /// <summary>
        /// SetupModel runs before the dropdown is set, so _edittMdel is already in place for
        /// InitializeFilterModel. The attribute service must exist before the saved queries are
        /// applied, and the canvas group is set last so view-only mode dims the finished rows.
        /// </summary>
        public void OpenAndEditFilter(FilterSpecs filter, bool isViewOnly = false)
        {
            SetLoading(false);
            SetupUiElementsEdit(isViewOnly);
            SetupModel(filter);
            SetupDataTypeDropdown(filter);
            _attributeListService.SetEditFilterQuery(filter.FilterQueries);
            SetupButtons(isViewOnly);
            RefreshFilterCanvasGroup(isViewOnly);
        }

        /// <summary>
        /// Selects the filter's type in the dropdown and then locks it. IndexOf returns -1 for an
        /// unknown name, which selects the placeholder at 0. For example, with [A, B, C] and type B
        /// the value is 2. With no names loaded, the type becomes the dropdown's only option.
        /// </summary>
        private void SetupDataTypeDropdown(FilterSpecs filter)
        {
            AdvanceFilterContent._dataTypeDropdown.gameObject.SetActive(true);

            if (_availableDataType.Count > 0)
            {
                var dataType = _availableDataType.IndexOf(filter.DataType.ToString());
                AdvanceFilterContent._dataTypeDropdown.SearchableDropdown.SetValue(dataType + 1);
            }
            else
            {
                AdvanceFilterContent._dataTypeDropdown.SearchableDropdown.SetOptions(new[] { filter.DataType.ToString() }, 0);
            }

            _selectedDataType = filter.DataType;
            AdvanceFilterContent._dataTypeDropdown.SearchableDropdown.IsInteractable = false;
        }

        private void SetupUiElementsEdit(bool isViewOnly)
        {
            AdvanceFilterContent._attributeTypeDropdown.gameObject.SetActive(false);
            AdvanceFilterContent._addAttributeButton.gameObject.SetActive(false);
            AdvanceFilterContent._createButton.gameObject.SetActive(false);
            AdvanceFilterContent._restartButton.gameObject.SetActive(false);
            AdvanceFilterContent._EditButton.gameObject.SetActive(!isViewOnly);
        }

        /// <summary>
        /// _edittMdel is the caller's object itself, and its FilterQueries is replaced by a copy of
        /// the same queries.
        /// </summary>
        private void SetupModel(FilterSpecs filter)
        {
            _edittMdel = filter;

            _edittMdel.FilterQueries = new List<FilterQuery>(filter.FilterQueries);
        }

        private void SetupButtons(bool isViewOnly)
        {
            if (!isViewOnly) AdvanceFilterContent._EditButton.onClick.AddListener(EditFilter);
        }

        /// <summary>
        /// Name and description are copied only when they are not blank. The name check below can
        /// still stop the update. On success the filter is saved, the dropdown is unlocked and the
        /// modal closes.
        /// </summary>
        private void EditFilter()
        {
            if (!AdvanceFilterContent._nameInput.InputFieldTmp.text.IsNullOrWhitespace())
            {
                _model.Name = AdvanceFilterContent._nameInput.InputFieldTmp.text;
            }
            if (!AdvanceFilterContent._filterDescriptionInput.InputFieldTmp.text.IsNullOrWhitespace())
            {
                _model.Description = AdvanceFilterContent._filterDescriptionInput.InputFieldTmp.text;
            }
            if (!FilterNameIsSetSuccessfully())
                return;
            FilterManager.Instance.EditFilter(_model);
            AdvanceFilterContent._EditButton.gameObject.SetActive(false);
            AdvanceFilterContent._dataTypeDropdown.SearchableDropdown.IsInteractable = true;
            ModalsContainer.TryCloseModal();

        }

        /// <summary>
        /// Returns the modal to its empty state. It sets the model to null, removes the button
        /// listeners so later AddListener calls do not stack, hides every control except the data
        /// type dropdown, and destroys the filter rows and the attribute list items.
        /// </summary>
        private void Clear()
        {
            _model = null;
            FilterRowServices.Clear();
            AdvanceFilterContent._addAttributeButton.onClick.RemoveAllListeners();
            AdvanceFilterContent._attributeTypeDropdown.SearchableDropdown.ClearEvents();
            RefreshFilterCanvasGroup(false);
            AdvanceFilterContent._dataTypeDropdown.SearchableDropdown.SetValue(0);
            AdvanceFilterContent._dataTypeDropdown.SearchableDropdown.IsInteractable = true;
            AdvanceFilterContent._contentTypeDropdown.gameObject.SetActive(false);
            AdvanceFilterContent._attributeTypeDropdown.gameObject.SetActive(false);
            AdvanceFilterContent._addAttributeButton.gameObject.SetActive(false);
            AdvanceFilterContent._filterValidationText.text = string.Empty;
            AdvanceFilterContent._nameInput.InputFieldTmp.text = "";
            AdvanceFilterContent._nameInput.gameObject.SetActive(false);
            AdvanceFilterContent._nameInput.InputFieldTmp.interactable = true;
            AdvanceFilterContent._createButton.gameObject.SetActive(false);
            AdvanceFilterContent._restartButton.onClick.RemoveAllListeners();
            AdvanceFilterContent._restartButton.gameObject.SetActive(false);

            AdvanceFilterContent._EditButton.gameObject.SetActive(false);
            AdvanceFilterContent._EditButton.onClick.RemoveAllListeners();

            AdvanceFilterContent._filterDescriptionInput.InputFieldTmp.text = "";
            AdvanceFilterContent._filterDescriptionInput.gameObject.SetActive(false);
            foreach (Transform child in AdvanceFilterContent._filterContent.Children())
            {
                Destroy(child.gameObject);
            }

            AdvanceFilterContent.SearchInputField.gameObject.SetActive(false);
            AdvanceFilterContent.AttributeItemScrollRect.gameObject.SetActive(false);
            foreach (Transform child in AdvanceFilterContent.AttributeItemScrollRect.content)
            {
                Destroy(child.gameObject);
            }

            AdvanceFilterContent._filterContainer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Deletes each filter row through its FilterRowInitializer and empties the inputs. The
        /// chosen data type and _model are kept, and Create is disabled until the filter is
        /// validated again.
        /// </summary>
        private void Restart()
        {
            foreach (Transform child in AdvanceFilterContent._filterContent.Children())
            {
                child.GetComponent<FilterRowInitializer>().DeleteParentRow();
            }

            AdvanceFilterContent._filterValidationText.text = string.Empty;
            AdvanceFilterContent._nameInput.InputFieldTmp.text = "";
            AdvanceFilterContent._nameInput.InputFieldTmp.interactable = true;
            AdvanceFilterContent._createButton.interactable = false;
            AdvanceFilterContent._EditButton.gameObject.SetActive(false);
            AdvanceFilterContent._filterDescriptionInput.InputFieldTmp.text = "";
        }

        private void GotAttributeFromCloud(List<FilterAttributes> filterAttributes)
        {
            SetLoading(false);
            // Unsubscribes itself, so only the first attribute delivery is handled.
            FilterManager.Instance.OnAvailableFilterAttribute -= GotAttributeFromCloud;
            if (filterAttributes.Count != 0)
            {
                // The map is filled only when it is empty, so later calls reuse it. For example,
                // attributes with content types X, X, Y give two entries, and X keeps the first
                // data type.
                if (_availableDatasource.Count != 0)
                {
                    _dataTypeAvailable?.Invoke(_availableDatasource.Values.ToArray());
                }
                else
                {
                    foreach (var filterAttribute in filterAttributes)
                    {
                        if (!_availableDatasource.ContainsKey(filterAttribute.FilterContentType))
                        {
                            _availableDatasource.Add(filterAttribute.FilterContentType, filterAttribute.FilterDataType);
                        }
                    }
                    _dataTypeAvailable?.Invoke(_availableDatasource.Values.ToArray());
                }
            }
            // After this, _dataTypeAvailable has no handler, so the dropdown is filled once per
            // HandleFilterAttributes. An empty attribute list removes it without ever filling the
            // dropdown.
            _dataTypeAvailable -= GetDataType;
        }

        /// <summary>
        /// Compares names as exact strings. It builds one data source holding the Source of every
        /// attribute with this data type, and returns those same attributes.
        /// </summary>
        private List<FilterAttributes> GetAttributes(string dataType)
        {
            _availableDatasourceContent.Clear();


            var source = new FilterDataSource(dataType.GetDataType());

            foreach (var filterAttribute in FilterManager.Instance.AdvancedFilterAttributes)
            {
                if (filterAttribute.FilterDataType != dataType) continue;
                source.AddSource(filterAttribute.Source);
            }

            _availableDatasourceContent.Add(source);

            return FilterManager.Instance.AdvancedFilterAttributes.Where(x => x.FilterDataType == dataType).ToList();
        }
    }
}
