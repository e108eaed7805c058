/*
 * Runs the import modal for production profiles. A chosen spreadsheet file is parsed by the
 * portfolio manager into ProductionProfiles, and every parsed profile starts out in the static
 * SelectedProductionProfiles list. The user then toggles profiles in or out and renames them,
 * picks or inherits the asset they belong to, and chooses a profile set. The create button then
 * uploads them one at a time. Shared state in _productionProfileValid, AssetSelected,
 * _selectedProfileSet and ImportState decides which tabs and buttons are usable, so most handlers
 * end by calling RefreshCreateButtonEnabled and ValidateTabs. Init must run first, because it
 * wires every button and event that starts these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Import;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.IO.utils;
using Dorvorio.Models.API.Content;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.ProductionProfiles;
using GeoJSON.Net.Feature;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.DocumentImport
{
    /// <summary>
    /// Fills in the base import modal's hooks for production profiles. It supplies its own tab
    /// layout, tab validation, next-button rules, preview sizes and upload sequence.
    /// </summary>
    public class ProductionProfileImportUi : BaseImportUi
    {
        private Action _onProfileSetUploaded;
        /// <summary>
        /// All profiles parsed from the current file, in file order. SheetsController rows are
        /// addressed by an index into this list, and it is null after ClearAndReset.
        /// </summary>
        public List<IProductionProfile> ProductionProfiles;
        /// <summary>
        /// The set chosen in ProfileLayout. Uploads are assigned to it and overwrites are checked
        /// against it, and the create button stays hidden while it is null.
        /// </summary>
        private ProfileSet _selectedProfileSet;
        private IPortfolioManager _prodMan;
        public SheetsController SheetsController;

        protected override float FeaturePreviewSmallSize => 200;
        protected override float FeaturePreviewEditableSize => 200;
        protected override DataType[] AvailableDataTypes => new[] { DataType.ProductionProfile };

        /// <summary>
        /// The asset types a profile is imported for: those MapObject.HasProductionProfile names.
        /// </summary>
        public static readonly DataType[] SupportedDataTypes = new[]
        {
            DataType.Prospect,
            DataType.Field,
            DataType.Discovery
        };

        /// <summary>
        /// Tab indices follow the order of the Tabs dictionary: import 0, assign asset 1, profile
        /// 2, summary/upload 3. A value of -1 means the modal has no such tab, and ValidateTabs
        /// skips it.
        /// </summary>
        protected override int FileTabIndex => 0;
        protected override int AttributesTabIndex => -1;
        protected override int ProfileTabIndex => 2;
        protected override int AssignAssetTabIndex => 1;
        protected override int LayerTabIndex => -1;
        protected override int UploadTabIndex => 3;

        /// <summary>
        /// Gates the assign-asset and profile tabs and the create button. It is set false on reset,
        /// on any load failure, when the selection becomes empty, and when an included profile has
        /// a duplicate or empty name.
        /// </summary>
        private bool _productionProfileValid = true;
        /// <summary>
        /// Set when the import is opened from a map object. In that mode the asset comes from
        /// _mapObjectFromInfoPanel and the assign-asset tab is left out of validation and
        /// navigation.
        /// </summary>
        public bool ImportWithPredefinedAsset;
        private MapObject _mapObjectFromInfoPanel;
        /// <summary>
        /// Counts uploads that reported failure during the current SaveAndDrawContent run, for the
        /// final summary text.
        /// </summary>
        private int _failedUploadCount;

        public override string DocumentationUrl =>
            "https://docs.example/wiki/spaces/ESD/pages/183205889/How+to+import+production+profiles";

        /// <summary>
        /// A new dictionary is built on every access. Entries are listed in tab-index order, and
        /// OnUploadComplete relies on the last entry being the summary tab.
        /// </summary>
        protected override Dictionary<Button, RectTransform> Tabs =>
            new Dictionary<Button, RectTransform>
            {
                { _importModalContent.ImportTabButton, _importModalContent.ImportContent },
                { _importModalContent.AssignToAssetTabButton, _importModalContent.AssignAssetContent },
                { _importModalContent.ProfileTabButton, _importModalContent.ProfileContent },
                { _importModalContent.SummaryTabButton, _importModalContent.SummaryContent },
            };

        /// <summary>
        /// Static, so the list is shared by every instance of this class. ImportFile and
        /// ClearAndReset replace it with a new list rather than clearing it, and profiles leave it
        /// only through the include toggles.
        /// </summary>
        public static List<ProductionProfile> SelectedProductionProfiles = new List<ProductionProfile>();

        /// <summary>
        /// One-time wiring of buttons and events. ClearAndReset runs last, so the modal starts with
        /// no profiles, no set and the profile marked invalid.
        /// </summary>
        public void Init()
        {
            _prodMan = DataManagerFactory.GetPortfolioManager();

            _importModalContent.ImportFileButton.interactable = true;
            
            _importModalContent.UtmInputFader.HiddenAlpha = 0.5f;

            BaseInit();
            InitializeMapObjectList();
            _importModalContent.MapObjectList.OnSelectionChanged += MapObjectListAssetSelected;
            
            
            ImportState.OnValueChanged += SyncState;
            _importModalContent.ImportFileButton.onClick.AddListener(ImportFile);
            _importModalContent.CreateButton.onClick.AddListener(SaveAndDrawContent);
            _importModalContent.GeometryTypeText.gameObject.SetActive(false);
            _importModalContent.ItemInputFieldSearch.onEndEdit.AddListener(text =>
            {
                // Asset search only offers prospects, fields and discoveries, the same filter that
                // is used when searching by the name found in the file.
                SearchForAsset(text, true, filter: x => SupportedDataTypes.Contains(x.DataType));
            });	
            _importModalContent.ClearSearchButton.onClick.AddListener(ClearSearchForAsset);
            // Returning to the start page also drops predefined-asset mode, so a later import goes
            // through the assign-asset tab again.
            _importModalContent.HomeButton.onClick.AddListener(() =>
            {
                ImportModal.SetStartPage();
                ImportWithPredefinedAsset = false;
            });


            // When the profile drawer uploads a new profile set, the list of sets is fetched and
            // drawn again.
            _importModalContent.ProfileDrawer.OnProfileSetUploaded += RefreshProfileSets;
            _importModalContent.ProfileDrawer.Init();

            _importModalContent.ProfileLayout.InitBase(null, ProdLayoutType.Import);
            FeatureImportModel.OnAnyIncludeChanged += RefreshObjectCountVisuals;

            ClearAndReset();

        }

        public override void SetTheme(IUiStyle style)
        {
            base.SetTheme(style);
            _importModalContent.AssignProfileSetBg.color = style.UiLight;
            _importModalContent.ListBackground.color = style.UiLight;
            ComponentStyling.StyleInputField(_importModalContent.ItemInputFieldSearch, style);

            _importModalContent.MapObjectList.SetTheme(style);

            _importModalContent.ProfileLayout.SetTheme(style);
            ComponentStyling.StyleInputField(_importModalContent.ProfileItemInputFieldSearch, style);
            

            SheetsController.SetTheme(style);
        }

        protected override void ImportFile()
        {
            // The list is replaced before parsing because ProductionProfileParsingCompleted
            // appends to it. Without this, profiles from an earlier file would stay selected.
            SelectedProductionProfiles = new List<ProductionProfile>();
            base.ImportFile();
            if (ImportSource is ImportFileSource fileSource) fileSource.Import(ImportFileType.ProductionProfile);
        }

        protected override void ChangeTextImportFileButton()
        {
            _importModalContent.ImportFileButton.GetComponentInChildren<TMP_Text>().text =
                "Import production profiles\nRNB formatted Excel (.xlsm, .xlsx)";
        }

        /// <summary>
        /// File validity exists only for file sources. Any other source logs an error and returns
        /// before parsing starts.
        /// </summary>
        protected override void InitImportObject()
        {
            _importModalContent.LoadingBar.gameObject.SetActive(true);
            _importModalContent.ErrorTextTmp.gameObject.SetActive(false);
            var fileValidity = (ImportSource as ImportFileSource)?.FileValidity;
            if (fileValidity == null)
            {
                Debug.LogError("File validity is null when trying to import production profile.");
                return;
            }

            LoadProductionProfileAsync(fileValidity);
        }

        /// <summary>
        /// Runs as async void, so the caller does not wait. Every step after the await, including
        /// the preview and the event subscriptions, happens only once parsing finishes.
        /// </summary>
        private async void LoadProductionProfileAsync(FileImportValidity fileValidity)
        {
            // A file that could not be opened stops here, before parsing. The profile is marked
            // invalid so the later tabs stay locked.
            if (!(fileValidity.IsValid))
            {
                ShowErrorMessage("Failed to open the file. Please make sure the file is not open in another program.");
                _productionProfileValid = false;
                fileValidity.IsValid = false;
                return;
            }

            // Only the first chosen path is parsed.
            var (productionProfiles, parseErrors) = await _prodMan.LoadProductionProfileFromPath(fileValidity.FilePath[0]);

            // Parse errors build one message: a header line, then one line per error. For example,
            // two errors give three lines. Parsing still continues, so any profiles that were
            // returned are shown as well.
            if(parseErrors.Count > 0)
            {
                var errorString = "Failed to load production profile from file.\n";
                foreach (var parseError in parseErrors)
                {
                    errorString += parseError.ErrorMessage + "\n";
                }
                ShowErrorMessage(errorString);
                _productionProfileValid = false;
                fileValidity.IsValid = false;
                
            }

            ProductionProfiles = productionProfiles;
            
            // Fills the selection and the sheets first. The feature data and _importModel are then
            // built from the same profile list, so each remapped feature's Id can be matched to a
            // profile's ContentId.
            ProductionProfileParsingCompleted(fileValidity);
            (ImportSource as ImportFileSource)?.InitializeProductionFeatureData(ProductionProfiles);

            _importModel = new FeatureCollectionImportModel(ImportSource.Data);
            
            _importModalContent.FilenameLabel.transform.parent.gameObject.SetActive(true);
            // The filename label is filled only when the first selected profile carries an
            // original file name. Otherwise the label keeps its previous text.
            if (SelectedProductionProfiles?.Count > 0 && SelectedProductionProfiles[0].OriginalFileName != null)
            {
                _importModalContent.FilenameLabel.text =
                    "Filename: " + SelectedProductionProfiles[0].OriginalFileName;
            }

            DrawObjectPreview();
            // Hooks name and include changes only after _importModel exists, because the handlers
            // read its RemappedFeatures.
            SubscribeToFeatureImportModal();
        }

        /// <summary>
        /// Turns the parse result into the initial selection. With no profiles it marks the import
        /// invalid and shows the generic error only if no earlier error already marked the file
        /// invalid. Otherwise it selects every profile, initialises the sheets and pre-selects the
        /// asset.
        /// </summary>
        private void ProductionProfileParsingCompleted(FileImportValidity fileValidity)
        {
            if (ProductionProfiles.Count == 0)
            {
                if (fileValidity.IsValid)
                {
                    ShowErrorMessage("Failed to load production profile from file.");
                }

                _productionProfileValid = false;
                fileValidity.IsValid = false;
                return;
            }

            foreach (var productionProfile in ProductionProfiles)
            {
                SelectedProductionProfiles.Add(productionProfile as ProductionProfile);
            }

            if (SelectedProductionProfiles.Count > 0)
            {
                _productionProfileValid = true;
            }

            SheetsController.Init(this);

            _importModalContent.ProdProfileInputContent.gameObject.SetActive(true);
            _importModalContent.LoadingBar.gameObject.SetActive(false);

            // The asset comes from the map object that opened the modal: its reference content and
            // layer names become the selected item. AssetSelectedChanged then assigns it to every
            // selected profile and loads the profile sets.
            if (ImportWithPredefinedAsset)
            {
                var assetInfo = new CosmosItem(
                    _mapObjectFromInfoPanel.ReferenceContentType,
                    _mapObjectFromInfoPanel.ReferenceContentId.ToString(), _mapObjectFromInfoPanel.ReferenceDataType,
                    _mapObjectFromInfoPanel.ReferenceContentName);
                
                assetInfo.SetSublayerInfo(
                    _mapObjectFromInfoPanel.Layer.Parent.Name, 
                    _mapObjectFromInfoPanel.Layer.Name,
                    _mapObjectFromInfoPanel.Layer.Parent.Icon
                );
                
   
                AssetSelectedChanged(assetInfo);
            }
            else if (ProductionProfiles[0].ReferenceContentName != null)
            {
                _importModalContent.ItemInputFieldSearch.text = ProductionProfiles[0].ReferenceContentName;
                LatestSearch = "";
                SearchForAsset(ProductionProfiles[0].ReferenceContentName, true,
                    filter: x => SupportedDataTypes.Contains(x.DataType));
            }

            ValidateTabs();
        }

        /// <summary>
        /// For each remapped feature, a name edit renames the matching selected profile and an
        /// include toggle adds or removes that profile. The feature's Id is captured to find it.
        /// </summary>
        private void SubscribeToFeatureImportModal()
        {
            _importModel.RemappedFeatures?.ForEach(x =>
            {
                x.Name.OnChanged -= (newName =>
                {
                    RenameProductionProfile(newName, x.Id);
                });
                x.Name.OnChanged += (newName =>
                { 
                    RenameProductionProfile(newName, x.Id);
                });

                x.Include.OnChanged -= (isIncluded => UpdateSelectedProductionProfiles(isIncluded, x.Id));
                x.Include.OnChanged += (isIncluded => UpdateSelectedProductionProfiles(isIncluded, x.Id));
            });
        }

        /// <summary>
        /// Keeps the selection, the feature include flag and the sheet toggle in step for the
        /// profile whose ContentId is id. An empty id, or an id not found in ProductionProfiles,
        /// changes nothing.
        /// </summary>
        public void UpdateSelectedProductionProfiles(bool include, Guid id)
        {
            if(id == Guid.Empty)
            {
                return;
            }

            var profile =
                ProductionProfiles.FirstOrDefault(y => y.ContentId == id) as
                    ProductionProfile;

            if(profile == null)
            {
                return;
            }

            if (include)
            {
                AddProductionProfileToSelectedList(profile);
            }
            else
            {
                RemoveProductionProfileFromSelectedList(profile);
            }

            _importModel.RemappedFeatures.FirstOrDefault(x =>
                    x.Id == id)
                ?.Include.Set(include);

            // The sheet row is found by the profile's position in ProductionProfiles. For example,
            // the third parsed profile updates row index 2.
            SheetsController.RefreshToggleUi(ProductionProfiles.IndexOf(profile), include);

            RefreshSidePreview();
            RefreshCreateButtonEnabled();
            ValidateTabs();
        }

        /// <summary>
        /// Adding is skipped when a profile with the same ContentId is already selected, so
        /// repeated include events cannot duplicate it. Any successful add marks the import valid
        /// again.
        /// </summary>
        private void AddProductionProfileToSelectedList(ProductionProfile profile)
        {
            if(SelectedProductionProfiles.Any(x => x.ContentId == profile.ContentId))
            {
                return;
            }

            SelectedProductionProfiles.Add(profile);

            _productionProfileValid = true;
            
            ValidateTabs();
        }

        /// <summary>
        /// List.Remove uses the list's default equality for ProductionProfile. Emptying the
        /// selection marks the import invalid, which locks the asset and profile tabs.
        /// </summary>
        private void RemoveProductionProfileFromSelectedList(ProductionProfile profile)
        {
            SelectedProductionProfiles.Remove(profile);
            if (SelectedProductionProfiles.Count == 0)
            {
                _productionProfileValid = false;
            }
            

            ValidateTabs();
        }

        /// <summary>
        /// Only selected profiles are renamed, because the lookup is in SelectedProductionProfiles.
        /// An excluded profile keeps its old name, though the duplicate check in RefreshSidePreview
        /// still runs.
        /// </summary>
        private void RenameProductionProfile(string newName, Guid contentId)
        {
            RefreshSidePreview();

            SelectedProductionProfiles
                .FirstOrDefault(x => x.ContentId == contentId)
                ?.UpdateName(newName);

            RefreshCreateButtonEnabled();
            ValidateTabs();
        }

        /// <summary>
        /// Flags duplicate or empty names among included features, but only while data is loaded
        /// and no upload has started. A name counts as a duplicate when another included feature
        /// with a non-empty Id, or a profile already in the selected set, has the same name. For
        /// example, two included features both named "Base" flag each other. If one of them is
        /// excluded, neither is flagged.
        /// </summary>
        private void RefreshSidePreview()
        {
            if (ImportState.Value is State.Empty or >= State.Uploading)
                return;
            // Existing names come from ProfileLayout's cache for the selected set. If the set has
            // no cache entry, only the clash with other features is checked.
            var existingProfiles = new List<string>();
            if (_selectedProfileSet != null)
            {
                if (_importModalContent.ProfileLayout.ExistingProfileName
                    .TryGetValue(_selectedProfileSet.ContentId, out var profileNames))
                    existingProfiles = profileNames.ToList();

                int profileNameExistCounter = 0;
                foreach (var profile in _importModel.RemappedFeatures)
                {
                    bool profileNameExist = _importModel.RemappedFeatures.Any(x =>
                            x.Name.Value == profile.Name.Value && x.Id != Guid.Empty &&
                            x.Id != profile.Id && x.Include.Value)
                    || existingProfiles.Contains(profile.Name.Value);

                    if (string.IsNullOrEmpty(profile.Name))
                    {
                        profileNameExist = true;
                        profile.IsProfileNameEmpty = true;
                    }
                    else
                    {
                        profile.IsProfileNameEmpty = false;
                    }

                    if (profile.Include.Value)
                    {
                        profile.ProfileNameExist.Set(profileNameExist);

                        if (profileNameExist)
                        {
                            profileNameExistCounter++;
                        }
                    }
                    else
                    {
                        profile?.ProfileNameExist.Set(false);
                    }
                }

                // Validity is recomputed only here, in the branch with a profile set. It needs
                // zero flagged included profiles and at least one selected profile.
                _productionProfileValid = profileNameExistCounter == 0 && SelectedProductionProfiles.Count > 0;
            }
            else
            {
                // With no set chosen, nothing can clash with existing profiles, so every flag is
                // cleared.
                if (_importModel?.RemappedFeatures == null) return;
                foreach (var profile in _importModel.RemappedFeatures)
                {
                    profile?.ProfileNameExist.Set(false);
                }
            }
        }

        /// <summary>
        /// Opening with a map object switches to predefined-asset mode and keeps the object for
        /// ProductionProfileParsingCompleted. Opening without one clears both, so a stale object
        /// cannot carry over.
        /// </summary>
        public override void OpenAndInitFileImport(MapObject mapObject = null)
        {
            ImportType = ImportType.File;
            base.OpenAndInitFileImport();
            _importModalContent.ImportFileButton.interactable = true;
            _importModalContent.LoadingBar.gameObject.SetActive(false);
            _importModalContent.ErrorTextTmp.gameObject.SetActive(false);
            if (mapObject != null)
            {
                ImportWithPredefinedAsset = true;
                _mapObjectFromInfoPanel = mapObject;
            }
            else
            {
                ImportWithPredefinedAsset = false;
                _mapObjectFromInfoPanel = null;
            }
        }

        /// <summary>
        /// Handlers are removed first because GetProfileSetsListAndDraw adds them again, so
        /// repeated refreshes do not stack duplicate subscriptions.
        /// </summary>
        private void RefreshProfileSets()
        {
            _importModalContent.ProfileLayout.OnLoadingPermissions -= RefreshProfileSetLoadingBar;
            _importModalContent.ProfileLayout.OnProfileSelectedChanged -= ProfileSelectedChanged;


            _importModalContent.LoadingBar.gameObject.SetActive(true);
            RefreshProfileSetLoadingBar(true);
            GetProfileSetsListAndDraw();
            RefreshSidePreview();
        }

        /// <summary>
        /// Lists every available profile set with an empty profile array, then fills in the
        /// profiles that the asset already has in each set. Only sets that were already listed are
        /// filled. For example, if sets S1 and S2 are available and the asset has profiles in S2
        /// and S3, then S1 stays empty, S2 is filled and S3 is dropped.
        /// </summary>
        private void GetProfileSetsListAndDraw()
        {
            // Needs both a selection and an asset. Otherwise it returns before anything is
            // subscribed or requested.
            if (!SelectedProductionProfiles.HasContent()) return;
            if (AssetSelected == null) return;

            _importModalContent.ProfileSetLabel.text = "Profile set: ";
            _importModalContent.ProfileLayout.OnLoadingPermissions += RefreshProfileSetLoadingBar;
            _importModalContent.ProfileLayout.OnProfileSelectedChanged += ProfileSelectedChanged;

            var portfolioMan = DataManagerFactory.GetPortfolioManager();

            portfolioMan.GetAvailableProfileSets((sets, success) =>
            {
                if (success)
                {
                    var dict = new Dictionary<ProfileSet, ProductionProfile[]>();

                    foreach (var set in sets)
                    {
                        dict.Add(set, System.Array.Empty<ProductionProfile>());
                    }

                    // The first selected profile is used as the lookup. AssetSelectedChanged
                    // assigns the same asset to every selected profile, so its reference stands
                    // for all of them.
                    portfolioMan.GetProductionProfileAndSetForMapObject(SelectedProductionProfiles[0].ReferenceContentId,
                        (data) =>
                        {
                            _importModalContent.LoadingBar.gameObject.SetActive(false);

                            foreach (var kvp in data)
                            {
                                if (dict.Any(x => x.Key.ContentId.Equals(kvp.Key.ContentId)))
                                {
                                    var key = dict.First(x => x.Key.ContentId.Equals(kvp.Key.ContentId)).Key;

                                    dict[key] = kvp.Value;
                                }
                            }

                            _importModalContent.ProfileLayout.InitProductionLayout(dict, AssetSelected,
                                ProdLayoutType.Import);


                        });
                }
            });
        }

        private void RefreshProfileSetLoadingBar(bool isLoading)
        {
            _importModalContent.ProfileSetLoadingBar.gameObject.SetActive(isLoading);
        }

        public override void Reset()
        {
            ClearAndReset();
        }

        /// <summary>
        /// Clears the local state first, then the base state. SelectedProductionProfiles gets a new
        /// list, and the previous list is not cleared.
        /// </summary>
        protected override void ClearAndReset()
        {
            _productionProfileValid = false;
            _selectedProfileSet = null;
            ProductionProfiles = null;
            SelectedProductionProfiles = new List<ProductionProfile>();
            LatestSearch = string.Empty;
            base.ClearAndReset();
        }

        /// <summary>
        /// The create button shows only on tab index TabButtons.Length - 2, only with a set chosen,
        /// only with valid profiles and only before uploading. For example, with four tab buttons
        /// that is index 2, the profile tab.
        /// </summary>
        protected override void RefreshCreateButtonEnabled()
        {
            _importModalContent.SidePanel.gameObject.SetActive(AssetSelected != null);
            _importModalContent.CreateButton.gameObject.SetActive(ActiveTabIndex == TabButtons.Length - 2 &&
                                                                  _selectedProfileSet != null &&
                                                                  _productionProfileValid &&
                                                                  ImportState.Value < State.Uploading);
        }

        /// <summary>
        /// Rebuilds the list of tab index and validity pairs, applies it to tab interactivity, then
        /// calls SetTab on the current tab again. The summary tab unlocks only once uploading has
        /// begun.
        /// </summary>
        protected override void ValidateTabs()
        {
            var isUploadDone = ImportState.Value >= State.Uploading;
             
            if (ImportWithPredefinedAsset == false)
            {
                _tabIndexValidationPairs = new List<(int tabIndex, bool isValid)>
                {
                    (FileTabIndex, true),
                    (AssignAssetTabIndex, _productionProfileValid),
                    (ProfileTabIndex, AssetSelected != null && _productionProfileValid),
                    (UploadTabIndex, isUploadDone)
                };
            }
            else
            {
                // In predefined-asset mode the asset is already known, so the profile tab depends
                // only on the profiles, and the assign-asset tab gets no pair.
                _tabIndexValidationPairs = new List<(int tabIndex, bool isValid)>
                {
                    (FileTabIndex, true),
                    (ProfileTabIndex, _productionProfileValid),
                    (UploadTabIndex, isUploadDone)
                };
            }

            
            foreach (var (tabIndex, isValid) in _tabIndexValidationPairs)
            {
                if (tabIndex != -1)
                    SetTabInteractive(tabIndex, isValid);
            }

            SetTab(ActiveTabIndex);
        }

        /// <summary>
        /// Raised by ProfileLayout. The duplicate check runs before the button and tab refresh
        /// because they read the validity it sets.
        /// </summary>
        private void ProfileSelectedChanged(ProfileSet profileSet)
        {
            _selectedProfileSet = profileSet;
            UpdateProfileSummaryUi();
            RefreshSidePreview();
            RefreshCreateButtonEnabled();
            ValidateTabs();
        }

        /// <summary>
        /// After the base records the selection, each currently selected profile gets a reference
        /// to the asset. Profiles excluded at this moment are not updated. The profile sets are
        /// then reloaded for that asset. A null item stops after the base call.
        /// </summary>
        protected override void AssetSelectedChanged(CosmosItem item)
        {
            base.AssetSelectedChanged(item);
            if (item == null) return;
            foreach (var profile in SelectedProductionProfiles)
            {
                profile.AssignAsset(new ContentReference(AssetSelected.ContentType,
                    AssetSelected.ContentId.ToGuid(), AssetSelected.DataType, AssetSelected.Name));
            }

            RefreshProfileSets();
        }

        protected override void RefreshAssetSelectedUi(CosmosItem item)
        {
            if (item != null)
            {
                EnableAssetSummaryUi(true);
                UpdateAssetSummaryUi(item); // show asset that was selected
                UpdateProfileSummaryUi();
            }
        }

        /// <summary>
        /// In predefined-asset mode, tab 0 leads straight to tab 2; otherwise the next tab is the
        /// current one plus one. The button shows only if that index has a validity pair marked
        /// valid. When no pair is found, FirstOrDefault returns (0, false), which hides it. For
        /// example, from tab 2 the next tab is 3, so the button appears only once the upload has
        /// started.
        /// </summary>
        protected override void RefreshNextButton()
        {
            if (ImportWithPredefinedAsset) // go to profile set selection if info button import
            {
                if (_tabIndexValidationPairs == null || _tabIndexValidationPairs.Count == 0)
                {
                    _importModalContent.NextButton.gameObject.SetActive(false);
                    return;
                }

                NextTabIndex = ActiveTabIndex + 1;
                if (ActiveTabIndex == 0)
                {
                    NextTabIndex = 2;
                }

                if (NextTabIndex == TabButtons.Length - 2) //upload tab
                {
                    _importModalContent.NextButton.gameObject.SetActive(false);
                }


                // Find the next tab in the list that exists and is valid
                var nextPair =
                    _tabIndexValidationPairs.FirstOrDefault(pair =>
                        pair.Item1 == NextTabIndex); // look for pair where tab index is next tab index

                if (nextPair.Item1 == NextTabIndex && nextPair.Item2)
                {
                    _importModalContent.NextButton.gameObject.SetActive(true);
                }
                else
                {
                    _importModalContent.NextButton.gameObject.SetActive(false);
                }
            }
            else
            {
                base.RefreshNextButton();
            }
        }

        private void UpdateProfileSummaryUi()
        {
            _importModalContent.ProfileSetLabel.transform.parent.gameObject.SetActive(_selectedProfileSet != null);
            if (_selectedProfileSet != null)
            {
                _importModalContent.ProfileSetLabel.text =
                    "Profile set: " + _selectedProfileSet.Name;
            }
        }

        /// <summary>
        /// Locks the modal before uploading: it moves to the upload tab and sets the Uploading
        /// state, which freezes the side-preview checks and the create button. It then redraws the
        /// preview, gathers the feature models that will show each profile's result, and starts the
        /// queue with the failure count set to zero.
        /// </summary>
        protected override void SaveAndDrawContent()
        {
            InitializeLayerInputButton();
            SetTab(UploadTabIndex);
            ImportState.Value = State.Uploading;

            _importModalContent.DataSourceIcon.gameObject.SetActive(false);
             _importModalContent.ProfileInfoHeader.gameObject.SetActive(false);
            
            _importModalContent.SuccessCountText.text =
                $"Uploading {SelectedProductionProfiles.Count} production profiles";

            UpdateAssetSummaryUi(AssetSelected);
            _importModalContent.LoadingBar.gameObject.SetActive(true);

            DrawObjectPreview(true);

            var featureImportModelList = _importModalContent.FeaturePreviewLayout.GetFeatureImportModels();


            var queue = new Queue<IProductionProfile>(SelectedProductionProfiles);
            _failedUploadCount = 0;
            ProcessQueue(queue, featureImportModelList);
        }

        /// <summary>
        /// Uploads one profile at a time: the next dequeue happens only inside the upload callback,
        /// so uploads never overlap and their order follows SelectedProductionProfiles. An empty
        /// queue, including one that started empty, ends in OnUploadComplete, whose summary counts
        /// the profiles that failed.
        /// </summary>
        private void ProcessQueue(Queue<IProductionProfile> queue,
            List<FeatureImportModel> featureImportModelList)
        {
            if (queue.Count > 0)
            {
                var productionProfile = queue.Dequeue();

                // The profile set is attached before the overwrite check and the upload. The
                // permission transfer after a successful upload then reads it back from the
                // profile.
                productionProfile.AssignProfileSet(_selectedProfileSet);

                CheckForOverwrite(productionProfile, () =>

                DataManagerFactory.GetPortfolioManager().UploadProductionProfile(
                    productionProfile, (contentId, success, message) =>
                    {
                        if (success)
                        {
                            Debug.Log("Successfully uploaded the production profile " + productionProfile.Name);
                            // After a successful upload, permissions move from the profile's set
                            // to the new profile's ContentId.
                            Dorvorio.Core.Managers.AppManagers.Singleton<PermissionManager>.Instance
                                .TransferPermissions(productionProfile.ProfileSet, productionProfile.ContentId);
                            // The feature whose Id matches the profile's ContentId is marked
                            // loaded (true) or failed (false) in the preview.
                            featureImportModelList
                                .FirstOrDefault(x => x.Id == productionProfile.ContentId)
                                ?.FeatureLoaded.Set(true);
                        }
                        else
                        {
                            _failedUploadCount++;
                            Debug.LogError("Failed to upload the production profile " + productionProfile.Name + " " +
                                      message);
                            featureImportModelList
                                .FirstOrDefault(x => x.Id == productionProfile.ContentId)
                                ?.FeatureLoaded.Set(false);
                        }

                        ProcessQueue(queue, featureImportModelList);
                    }));
            }
            else
            {
                // This always reports success; individual failures are reported through
                // _failedUploadCount in the summary text.
                OnUploadComplete(Guid.NewGuid(), true, "All uploads completed");
            }
        }

        /// <summary>
        /// Fetches all profile sets and then the profiles in the selected set through two nested
        /// callbacks. Any failed fetch, or a selected set that is no longer listed, leaves the
        /// profile's ContentId unchanged. onChecked runs once the check has ended, either way.
        /// </summary>
        private void CheckForOverwrite(IProductionProfile newProductionProfile, Action onChecked)
        {
            var portfolioManager = DataManagerFactory.GetPortfolioManager();
            
            portfolioManager.GetAvailableProfileSets((sets, gotProfileSetsSuccessfully) =>
            {
                if (!gotProfileSetsSuccessfully)
                {
                    onChecked?.Invoke();
                    return;
                }

                var existingProfileSet = sets.FirstOrDefault(x => x.ContentId == _selectedProfileSet.ContentId);

                var existsInSet = sets.Any(x => x.ContentId.Equals(_selectedProfileSet.ContentId));
                
                if (!existsInSet)
                {
                    onChecked?.Invoke();
                    return;
                }
                
                portfolioManager.GetProductionProfilesInProfileSet(existingProfileSet, (profiles, gotProfilesSuccessfully) =>
                {
                    if (!gotProfilesSuccessfully)
                    {
                        onChecked?.Invoke();
                        return;
                    }

                    profiles.ForEach(cloudProfile =>
                    {
                        // A profile already in the set with the same name and the same reference
                        // asset is treated as the same profile. Its ContentId is copied, so the
                        // upload targets it instead of creating a second one.
                        var isOverwriting = cloudProfile.Name == newProductionProfile.Name && cloudProfile.ReferenceContentId == newProductionProfile.ReferenceContentId;
                        if (isOverwriting)
                        {
                            newProductionProfile.UpdateContentId(cloudProfile.ContentId);
                        }
                    });
                    onChecked?.Invoke();
                });
            });
        }


        /// <summary>
        /// Hides the loading bar. On success it sets UploadSuccessful, revalidates the tabs and
        /// shows either the failure count or the all-succeeded text. For example, a failed count of
        /// 2 gives "Failed to upload 2 production profile(s).". It then opens the last tab and
        /// reloads the attachments of the asset's map object.
        /// </summary>
        private void OnUploadComplete(Guid contentId, bool success, String message)
        {
            _importModalContent.LoadingBar.gameObject.SetActive(false);

            if (success)
            {
                Debug.Log("Successfully uploaded all production profiles");
                ImportState.Value = State.UploadSuccessful;
                ValidateTabs();
                _importModalContent.SuccessCountText.text = _failedUploadCount > 0
                    ? $"Failed to upload {_failedUploadCount} production profile(s)."
                    : "Successfully uploaded all production profiles.";
                UpdateAssetSummaryUi(AssetSelected);
                
                // The index of the last key equals the key count minus one, so with the four tabs
                // this is 3, the summary tab.
                var lastTabIndex = Tabs.Keys.ToList().IndexOf(Tabs.Keys.Last());
                SetTab(lastTabIndex);

                Singleton<ContentManager>.Instance.FindMapObject(SelectedProductionProfiles[0].ReferenceContentId)?.TryLoadAllAttachments();
            }
            else
            {
                Debug.LogError("Failed to upload the production profiles " + message);
            }
        }

        protected override void ApplyAttributesMapping()
        {
        }

        /// <summary>
        /// Each imported key that KeyExists finds among the available keys is mapped to an
        /// attribute of the same name.
        /// </summary>
        protected override void DrawAttributeMap(FeatureCollectionImportModel importObject,
            List<Feature> features,
            string[] importedKeys, string[] availableKeys)
        {
            var matchedKeys = importedKeys.Where(x => KeyExists(x, availableKeys)).ToList();
            var remainingKeys = availableKeys.ToList();
            foreach (var matchedKey in matchedKeys)
            {
                importObject.MapAttributes(matchedKey, matchedKey);

                if (remainingKeys.Contains(matchedKey))
                {
                    remainingKeys.Remove(matchedKey);
                }
            }
        }

        protected override void ClearAttributeMap()
        {
        }

        /// <summary>
        /// Uploading and every later state give the Uploading preview, AssetValid gives the
        /// editable preview, and all other states give none.
        /// </summary>
        protected override PreviewState GetState()
        {
            if (ImportState.Value >= State.Uploading)
                return PreviewState.Uploading;
            if (ImportState.Value == State.AssetValid)
                return PreviewState.Editable;
            return PreviewState.None;
        }

        /// <summary>
        /// Sizes the preview by import state. Before DataParsedWithErrors the size is 0. From there
        /// until Uploading it is the editable size, 200, because AvailableDataTypes always contains
        /// ProductionProfile. From Uploading on, tab 3 gives the full size, and otherwise the size
        /// follows state.
        /// </summary>
        protected override float GetSize(PreviewState state)
        {
            if (ImportState.Value < State.DataParsedWithErrors) return 0;
            if (AvailableDataTypes.Contains(DataType.ProductionProfile))
            {
                switch (ImportState.Value)
                {
                    case >= State.DataParsedWithErrors and < State.Uploading:
                        return FeaturePreviewEditableSize;
                }
            }

            if (ActiveTabIndex == 3)
                return FeaturePreviewFullSize;

            return state switch
            {
                PreviewState.None => 0,
                PreviewState.Small => FeaturePreviewSmallSize,
                PreviewState.Editable => FeaturePreviewEditableSize,
                PreviewState.Uploading => FeaturePreviewFullSize,
                _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
            };
        }
    }
}
