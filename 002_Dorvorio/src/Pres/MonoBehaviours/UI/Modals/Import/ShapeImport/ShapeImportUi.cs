/*
 * Runs the shape-import modal for prospect and lead candidate shapes. The shapes come from a
 * shapefile or GeoJSON file, from selected map objects, or from a deep link, and move through
 * file, attribute-mapping, layer and upload tabs. Each entry point sets ImportType and
 * ImportSource, and then InitImportObject builds a FeatureCollectionImportModel from the source
 * data, validates the tabs and draws a preview. DrawAttributeMap fills pooled AttributeMapItem
 * rows whose callbacks write mappings into that model and set MapAttributesDirty until
 * ApplyAttributesMapping runs. Init hooks up the UI listeners and the ImportState subscription,
 * and Reset replays whichever entry point matches the current source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Import;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.Map;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.ShapeImport
{
    public class ShapeImportUi : BaseImportUi
    {
        /// <summary>
        /// Backing field for AttributePool, which creates the pool on first access.
        /// </summary>
        private Pool<AttributeMapItem> _attributePool;
        /// <summary>
        /// Rows currently handed out by the pool. The pool's get and return callbacks keep this
        /// list in step, and SetTheme, ClearAttributeMap and the row mapping callbacks all read it.
        /// </summary>
        private readonly List<AttributeMapItem> _activeAttributeMapItem = new List<AttributeMapItem>();
        private bool _mapApplied;

        /// <summary>
        /// Preview height used by GetSize for the Editable state.
        /// </summary>
        protected override float FeaturePreviewEditableSize => 200f;
        /// <summary>
        /// The four present tabs follow the listed order of Tabs, as indices 0 to 3. An index of -1
        /// marks the profile and asset tabs, which this import does not have.
        /// </summary>
        protected override int FileTabIndex => 0;
        protected override int AttributesTabIndex => 1;
        protected override int ProfileTabIndex => -1;
        protected override int AssignAssetTabIndex => -1;
        protected override int LayerTabIndex => 2;
        protected override int UploadTabIndex => 3;

        public override string DocumentationUrl => "https://wiki.example/wiki/spaces/ESD/pages/6062114/How+to+Import+Prospect+and+Lead+Shapefiles";
        /// <summary>
        /// A new dictionary is built on every access.
        /// </summary>
        protected override Dictionary<UnityEngine.UI.Button, RectTransform> Tabs => new Dictionary<UnityEngine.UI.Button, RectTransform>
        { 
            { _importModalContent.ImportTabButton, _importModalContent.ImportContent },
            { _importModalContent.AttributeMapTabButton, _importModalContent.AttributeMapContent },
            { _importModalContent.LayerTabButton, _importModalContent.LayerContent },
            { _importModalContent.SummaryTabButton, _importModalContent.SummaryContent },
        };
        
        /// <summary>
        /// Rows are instantiated from the prefab under MapContainer. Getting a row adds it to
        /// _activeAttributeMapItem and shows it. Returning a row clears it, removes it from that
        /// list and hides it.
        /// </summary>
        private Pool<AttributeMapItem> AttributePool =>
            _attributePool ?? (_attributePool = new Pool<AttributeMapItem>(
                    () =>
                        Instantiate(_importModalContent.AttributeMapItemPrefab,
                            _importModalContent.MapContainer),
                    i =>
                    {
                        _activeAttributeMapItem.Add(i);
                        i.gameObject.SetActive(true);
                    },
                    i =>
                    {
                        i.Clear();
                        _activeAttributeMapItem.Remove(i);
                        i.gameObject.SetActive(false);
                    }
                )
            );

        /// <summary>
        /// Returns a new list of the model's remapped features, or null before any model has been
        /// built.
        /// </summary>
        public List<FeatureImportModel> RemappedFeatures => _importModel?.RemappedFeatures.ToList();

        private bool AttributesTabAvailable => FileImportValid;
        private bool ImportUploadReady => LayerValid;
        private bool ImportAndUploadSuccessful => ImportState.Value == State.UploadSuccessful;
        
        /// <summary>
        /// Only these two data types are offered, and Init builds the data type dropdown from them.
        /// </summary>
        protected override Dorvorio.Shared.Models.Internal.DataManagement.DataType[] AvailableDataTypes => new[]
        {
            Dorvorio.Shared.Models.Internal.DataManagement.DataType.ProspectCandidate,
            Dorvorio.Shared.Models.Internal.DataManagement.DataType.LeadCandidate
        };
        
        public void Init()
        {
            _importModalContent.UtmInputFader.HiddenAlpha = 0.5f;
            BaseInit();
            _importModalContent.MapFader.HiddenAlpha = 0.5f;
            // Option 0 is a placeholder, so the data type at index n of AvailableDataTypes appears
            // as option n+1. Union also drops duplicate names.
            ComponentStyling.SetOptions(_importModalContent.ImportDataType.DropdownTmp, new[] { "-- data type --" }.Union(AvailableDataTypes.Select(d => d.Name(true))));
            _importModalContent.ImportDataType.DropdownTmp.onValueChanged.AddListener(_ => OnInputDataTypeChanged());
            // The handler ignores the event argument and reads SelectedSubLayer from the input
            // instead.
            _importModalContent.LayerInput.OnSelectionChanged += l => LayerSelectedChanged(_importModalContent.LayerInput.SelectedSubLayer);
            
            // SyncState runs on every change of ImportState.
            ImportState.OnValueChanged += SyncState;
            RefreshSidePanelSize(false);
            
            _importModalContent.ImportFileButton.onClick.AddListener(ImportFile);
            _importModalContent.AttributesHint.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOn;
            _importModalContent.AttributesHintButton.GetComponent<UnityEngine.EventSystems.EventTrigger>().SetHoverEvents(_importModalContent.AttributesHint.SetVisible);
            _importModalContent.CreateButton.onClick.AddListener(SaveAndDrawContent);
            _importModalContent.HomeButton.onClick.AddListener(ImportModal.SetStartPage);
            // This subscribes to an event on the FeatureImportModel type itself, so toggling the
            // include flag on any feature model refreshes the object counts.
            FeatureImportModel.OnAnyIncludeChanged += RefreshObjectCountVisuals;
            // Leaves the modal in its cleared starting state once all listeners are in place.
            ClearAndReset();
        }
        
        /// <summary>
        /// Only rows currently active are restyled. Rows sitting in the pool keep their previous
        /// theme until they are handed out again.
        /// </summary>
        public override void SetTheme(IUiStyle style)
        {
            base.SetTheme(style);
            foreach (var t in _activeAttributeMapItem)
            {
                t.SetTheme(style);
            }
        }

        protected override void ChangeTextImportFileButton()
        {
            _importModalContent.ImportFileButton.GetComponentInChildren<TMPro.TMP_Text>().text = $"Import file\n(.shp, .geojson, .json)";
        }
        
        /// <summary>
        /// ImportType is set first so that it already reads File when the base method runs.
        /// </summary>
        public override void OpenAndInitFileImport(Dorvorio.Pres.MapObjects.MapObject mapObject = null)
        {
            ImportType = ImportType.File;
            base.OpenAndInitFileImport();
        }

        /// <summary>
        /// Wraps each map object's Feature into one FeatureCollection and imports it as a generic
        /// feature set.
        /// </summary>
        public void OpenAndInitGeometryImport(IEnumerable<Dorvorio.Pres.MapObjects.MapObject> mapObjects)
        {
            OpenAndInitGeometryImport(new FeatureCollection(mapObjects.Select(m => m.Feature).ToList()), ImportType.GenericFeature);
        }
        
        /// <summary>
        /// Deep links only clear the UI, while other types get the full ClearAndReset. The data is
        /// then wrapped as a FeatureSource, the file tab is hidden because no file is picked, the
        /// state jumps to ImportDataValid, the attributes tab is enabled and the import modal opens
        /// in shape mode.
        /// </summary>
        public void OpenAndInitGeometryImport(FeatureCollection data, ImportType importType)
        {
            ImportType = importType;


            if (importType == ImportType.DeepLink)
            {
                ClearUi();
            }
            else
            {
                ClearAndReset();
            }

            ImportSource = new FeatureSource(data);
            _importModalContent.ImportTabButton.gameObject.SetActive(false);
            ImportState.Value = State.ImportDataValid;
            InitImportObject();
            SetTabInteractive(AttributesTabIndex);
            ModalBase.MainCanvas.ModalsContainer.Open<ImportModal>(m =>
                (m as ImportModal).SetImport(ImportModal.ImportType.Shape, false));
        }

        /// <summary>
        /// The base prepares the source first. Only an ImportFileSource is then imported as a
        /// shapefile, and any other source does nothing here.
        /// </summary>
        protected override void ImportFile()
        {
            base.ImportFile();
            (ImportSource as ImportFileSource)?.Import(ImportFileType.ShapeFile);
        }

        /// <summary>
        /// Only File sources need parsing with ConversionInfo, because the other types already
        /// carry their features in a FeatureSource. Any other ImportType throws.
        /// </summary>
        protected override void InitImportObject()
        {
            switch (ImportType)
            {
                case ImportType.File:
                case ImportType.GenericFeature:
                case ImportType.DeepLink:
                    if (ImportType == ImportType.File)
                    {
                        (ImportSource as ImportFileSource)?.ParseData(ConversionInfo);
                    }
                    _importModel = new FeatureCollectionImportModel(ImportSource.Data);
                    ValidateTabs();
                    DrawObjectPreview();
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A snapshot is iterated because each Return callback removes the row from
        /// _activeAttributeMapItem, and changing the list while enumerating it would throw.
        /// </summary>
        protected override void ClearAttributeMap()
        {
            foreach (var attr in _activeAttributeMapItem.ToArray())
            {
                AttributePool.Return(attr);
            }
        }
    
        protected override PreviewState GetState()
        {
            // The state checks run from the most advanced down, so the first match wins. Any state
            // at or past Uploading shows the full preview.
            if (ImportState.Value >= State.Uploading)
            {
                return PreviewState.Uploading;
            }

            // A data type chosen before upload gives Editable, which is 200 units in GetSize.
            if (DataTypeValid)
            {
                return PreviewState.Editable;
            }

            if (FileImportValid)
            {
                return PreviewState.Small;
            }
            
            return PreviewState.None;
        }

        /// <summary>
        /// The upload tab always gets the full preview, so on tab 3 even a Small state returns
        /// FeaturePreviewFullSize.
        /// </summary>
        protected override float GetSize(PreviewState state)
        {
            if (ActiveTabIndex == UploadTabIndex)
            {
                return FeaturePreviewFullSize;
            }
            
            switch (state)
            {
                case PreviewState.None:
                    return 0;
                case PreviewState.Small:
                    return FeaturePreviewSmallSize;
                case PreviewState.Editable:
                    return FeaturePreviewEditableSize;
                case PreviewState.Uploading:
                    return FeaturePreviewFullSize;

                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
        
    
        /// <summary>
        /// Builds one mapping row per imported attribute worth showing, in a different way for each
        /// import type. File imports split keys into auto-matched and unmatched sets, deep links
        /// list every key, and generic features show no rows at all.
        /// </summary>
        protected override void DrawAttributeMap(
            FeatureCollectionImportModel importObject,
            List<Feature> features, 
            string[] importedKeys, string[] availableKeys)
        {
            // Tracks whether the error text should be shown at the end. The skipped-keys note
            // counts as an error so that its text is displayed.
            bool hasError = false;
            if (importObject.SkippedKeys)
            {
                hasError = true;
                _importModalContent.MappingErrorText.text =
                    $"Note: skipped some non-shared attributes.\nNot all attributes are available for every shape in the collection, these will not be mapped in the current version of Dorvorio.";
            }
            switch (ImportType)
            {
                case ImportType.File:
                    var fileType = (ImportSource as ImportFileSource).FileType;
                    switch (fileType)
                    {
                        case ImportFileType.ShapeFile:
                        case ImportFileType.GeoJson:
                        {
                            // The matched keys are those KeyExists accepts against the target
                            // keys, and the rest are left for the user to map.
                            var matchedKeys = importedKeys.Where(x => KeyExists(x, availableKeys)).ToList();
                            var unmatchedKeys = importedKeys.Where(x => !KeyExists(x, availableKeys)).ToList();
                            var mapable = availableKeys.ToList();
                            foreach (var matchedKey in matchedKeys)
                            {
                                // ContentId gets no row. MapAttributes receives a freshly
                                // generated GUID string in place of a target key.
                                if (matchedKey.Equals("ContentId"))
                                {
                                    var newGuid = Guid.NewGuid();
                                    importObject.MapAttributes(matchedKey, newGuid.ToString());
                                    continue;
                                }
                        
                                // Get correct key case
                                var fromKey = matchedKey;
                                // The target key is found by a case-insensitive comparison. For
                                // example, a matched imported key "depth" with "Depth" among
                                // availableKeys is mapped from depth to Depth.
                                var toKey = availableKeys.First(x => x.ToLower().Equals(fromKey.ToLower()));
                                importObject.MapAttributes(fromKey, toKey);
                           
                                // Collects the distinct non-null values across all features.
                                // Values "A", "B", "A" display as "A, B", a single value shows as
                                // it is, and a key with no values gets no row.
                                var values = features.Where(f => f.Properties[matchedKey] != null)
                                    .Select(f => f.Properties[matchedKey].ToString()).Distinct().ToArray();
                                if(values.Length == 0) continue;
                                var value = values.Length > 1 ? string.Join(", ", values) : values.GetFirst();

                                // Every row offers all available keys as targets, each through its
                                // own array copy.
                                var item = AttributePool.Get().Init(fromKey, value, mapable.ToArray());
                                // When a row is mapped, the mapping is marked dirty and recorded,
                                // and the mapped key set is rebuilt from the ToKey of every active
                                // row.
                                item.OnValueMapped += map =>
                                {
                                    MapAttributesDirty = true;
                                    importObject.MapAttributes(map.Key, map.Value);
                                    importObject.UpdateMappedKeys(_activeAttributeMapItem.Select(m => m.ToKey)
                                        .ToArray());
                                };
                                // Preselects the dropdown with the imported key's own name.
                                item.UpdateVisualValueInDropdown(matchedKey);
                            }
                       
                            SetMappingStatusText(matchedKeys);
                        
                            try
                            {
                                // With no unmatched keys there are no user-driven rows, so the
                                // mapping is marked dirty here directly.
                                if (unmatchedKeys.Count > 0)
                                {
                                    for (var i = 0; i < unmatchedKeys.Count(); i++)
                                    {
                                        var index = i;
                                        var key = unmatchedKeys[index];
                                    
                                        // Special case: E&P
                                        if (key.Equals("ContentId"))
                                        {
                                            var newGuid = Guid.NewGuid();
                                            importObject.MapAttributes(key, newGuid.ToString());
                                            continue;
                                        }

                                        // Special case: E&P - remove temp
                                        if (key.Equals("ContentType") ||
                                            _importModel.DataTypeAutoMapKeys.Contains(key) ||
                                            string.IsNullOrEmpty(key))
                                        {
                                            continue;
                                        }

                                        // Reached only for keys other than ContentType, data-type
                                        // auto-mapped keys and empty keys. Values are collected
                                        // and shown as for matched keys.
                                        var values = features.Where(f => f.Properties[key] != null)
                                            .Select(f => f.Properties[key].ToString()).Distinct().ToArray();
                                        if(values.Length == 0) continue;
                                        var value = values.Length > 1 ? string.Join(", ", values) : values.GetFirst();
                                        var item = AttributePool.Get().Init(key, value, mapable.ToArray());
                                        item.OnValueMapped += map =>
                                        {
                                            MapAttributesDirty = true;
                                            importObject.MapAttributes(map.Key, map.Value);
                                            importObject.UpdateMappedKeys(_activeAttributeMapItem.Select(m => m.ToKey)
                                                .ToArray());
                                        };
                                        item.UpdateVisualValueInDropdown(key);
                                    }
                                }
                                else
                                {
                                    MapAttributesDirty = true;
                                }
                            }
                            catch (Exception e)
                            {
                                // Any failure while building the unmatched rows shows a generic
                                // message and is logged. Rows created before the failure stay in
                                // place.
                                hasError = true;
                                _importModalContent.MappingErrorText.text = "Failed setting up mapping, an unknown error occured. Please contact support";
                                Debug.LogError($"Failed validating attributes. {e}");
                            }

                            break;
                        }
                        case ImportFileType.Las:
                            throw new NotSupportedException();
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    break;
                
                case ImportType.DeepLink:
                    // Deep links skip the matched and unmatched split and show no status text.
                    // Every key gets a row offering availableKeys directly, except ContentType,
                    // ContentId and empty keys.
                    for (var i = 0; i < importedKeys.Length; i++)
                    {
                        var index = i;
                        var key = importedKeys[index];
                        switch (key)
                        {
                            // These keys are copy-only properties
                            case "ContentType":
                                continue;
                            case "ContentId":
                            {
                            
                                var newGuid = Guid.NewGuid();
                                importObject.MapAttributes(key, newGuid.ToString());
                                continue;
                            }
                            default:
                            {
                                if(string.IsNullOrEmpty(key)) continue;
                                var values = features.Select(f => f.Properties[key].ToString()).Distinct().ToArray();
                                var value = values.Length > 1 ? string.Join(", ", values) : values.GetFirst();
                                // A row is added only when the joined value is not empty. For
                                // example, every feature holding "" yields a single empty value
                                // and no row.
                                if (value != string.Empty)
                                {
                                    var item = AttributePool.Get().Init(key, value, availableKeys);
                                    item.OnValueMapped += map =>
                                    {
                                        MapAttributesDirty = true;
                                        importObject.MapAttributes(map.Key, map.Value);
                                        importObject.UpdateMappedKeys(_activeAttributeMapItem.Select(m => m.ToKey)
                                            .ToArray());
                                    };
                                    item.UpdateVisualValueInDropdown(key);
                                }

                                break;
                            }
                        }
                    }

                    break;
                
                // Generic feature imports show no mapping rows, so any existing rows are returned
                // to the pool.
                case ImportType.GenericFeature:
                    ClearAttributeMap();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The error text is shown only when the skipped-keys note or a setup failure set
            // hasError.
            _importModalContent.MappingErrorText.gameObject.SetActive(hasError);
        }



        /// <summary>
        /// Hides the status text when nothing matched. Otherwise it lists the keys with the
        /// trailing ", " removed, so ["Name", "Depth"] gives "Auto-mapped 2 properties: \nName,
        /// Depth".
        /// </summary>
        private void SetMappingStatusText(List<string> matchedKeys)
        {
            var hasMatchedKeys = matchedKeys.HasContent();
            _importModalContent.MappingStatusText.gameObject.SetActive(hasMatchedKeys);
            if(!hasMatchedKeys) return;

            string matchedKey = $"Auto-mapped {matchedKeys.Count} properties: \n";
            foreach (var key in matchedKeys)
            {
                matchedKey += key + ", ";
            }
            matchedKey = matchedKey.Remove(matchedKey.Length - 2);
            
            _importModalContent.MappingStatusText.text = matchedKey;
            // Rebuilds the layout at once so the scroll content resizes to fit the new text.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(_importModalContent.AttrScrollRect.content.RectTr());
        }

        /// <summary>
        /// Applies the pending mappings to the model and clears the dirty flag that the row
        /// callbacks set.
        /// </summary>
        protected override void ApplyAttributesMapping()
        {
            _importModel.ApplyMapping();
            MapAttributesDirty = false;
        }

        /// <summary>
        /// The type and data are read before any entry point runs, because the geometry entry point
        /// replaces ImportSource. Data is null unless the source is a FeatureSource, and having no
        /// source just clears and resets the modal.
        /// </summary>
        public override void Reset()
        {
            var importType = ImportSource?.ImportType;
            var data = ImportSource is FeatureSource fetureSource ? fetureSource.Data : null;

            switch (importType)
            {
                case ImportType.File:
                    OpenAndInitFileImport();
                    break;
                case ImportType.GenericFeature:
                    OpenAndInitGeometryImport(data, ImportType.GenericFeature);
                    break;
                case ImportType.DeepLink:
                    OpenAndInitGeometryImport(data, ImportType.DeepLink);
                    break;
                case null:
                    ClearAndReset();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
