/*
 * Runs surface import in the import modal, which has only file, layer and summary tabs. Init sets
 * up the controls, subscribes to layer, state and click events, and then clears the modal.
 * ImportFile asks a file source to import as a surface, and InitImportObject parses the data
 * asynchronously into an import model. It rejects the surface when the first feature's polygons
 * give more than 45000 by the (vertices − 2) × 3 count; otherwise it validates tabs and draws a
 * preview. GetState and GetSize together choose how large the preview panel is for the current
 * import state and active tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJSON.Net.Feature;
using Dorvorio.Core.Import;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layers;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.SurfaceImport
{
    public class SurfaceImportUi : BaseImportUi
    {
        private bool _mapApplied;
        protected override float FeaturePreviewEditableSize => 200f;
        protected override int FileTabIndex => 0;

        /// <summary>
        /// Tabs holds only three entries, so the attribute, profile and asset indices are -1 while
        /// file, layer and upload take 0, 1 and 2.
        /// </summary>
        protected override int AttributesTabIndex => -1;

        protected override int ProfileTabIndex => -1;

        protected override int AssignAssetTabIndex => -1;

        protected override int LayerTabIndex => 1;

        protected override int UploadTabIndex => 2;

        public override string DocumentationUrl => "https://docs.example/wiki/spaces/ESD/pages/82116611/Surface+import+and+settings";

        /// <summary>
        /// A new dictionary is built on each read, pairing each tab button with the content panel
        /// it shows.
        /// </summary>
        protected override Dictionary<Button, RectTransform> Tabs => new()
        {
            { _importModalContent.ImportTabButton, _importModalContent.ImportContent },
            { _importModalContent.LayerTabButton, _importModalContent.LayerContent },
            { _importModalContent.SummaryTabButton, _importModalContent.SummaryContent },
        };
        
        protected override DataType[] AvailableDataTypes => new[]
        {
            DataType.Surface
        };

        /// <summary>
        /// The file button and UTM fader are set before BaseInit, and ClearAndReset runs last so
        /// the modal opens with no data loaded.
        /// </summary>
        public void Init()
        {
            _importModalContent.ImportFileButton.interactable = true;
            _importModalContent.UtmInputFader.HiddenAlpha = 0.5f;
            
            BaseInit();

            // The event argument is ignored and the selected sub-layer is read from the input
            // itself.
            _importModalContent.LayerInput.OnSelectionChanged += _ =>
            {
                LayerSelectedChanged(_importModalContent.LayerInput.SelectedSubLayer);
            };
            
            ImportState.OnValueChanged += SyncState;
            RefreshSidePanelSize(false);
            _importModalContent.ImportFileButton.onClick.AddListener(ImportFile);
            _importModalContent.CreateButton.onClick.AddListener(SaveAndDrawContent);
            _importModalContent.GeometryTypeText.gameObject.SetActive(false);
            _importModalContent.HomeButton.onClick.AddListener(ImportModal.SetStartPage);
            
            // The event is reached through the type, not an instance, so object counts refresh
            // when any model's include flag changes.
            FeatureImportModel.OnAnyIncludeChanged += RefreshObjectCountVisuals;

            ClearAndReset();
        }
        
        public override void OpenAndInitFileImport(MapObjects.MapObject mapObject = null)
        {
            ImportType = ImportType.File;
            // The map object argument is not used; the base always receives null.
            base.OpenAndInitFileImport(null);
            _importModalContent.ImportFileButton.interactable = true;
            _importModalContent.LoadingBar.gameObject.SetActive(false);
            _importModalContent.ErrorTextTmp.gameObject.SetActive(false);
        }
        
        protected override void ImportFile()
        {
            base.ImportFile();
            // Sources other than a file source get only the base behaviour.
            if (ImportSource is ImportFileSource fileSource) fileSource.Import(ImportFileType.Surface);
        }
        
        protected override void ApplyAttributesMapping()
        {
        }
        
        protected override void ChangeTextImportFileButton()
        {
            _importModalContent.ImportFileButton.GetComponentInChildren<TMPro.TMP_Text>().text = "Import file\n(.xyz, .dat, .zmap, .tiff)";
        }

        protected override void InitImportObject()
        {
            switch (ImportType)
            {
                case ImportType.File:
                    // A non-file source skips parsing entirely.
                    if (ImportSource is not ImportFileSource fileSource) break;
                    _importModalContent.LoadingBar.gameObject.SetActive(true);
                    fileSource.ParseDataAsync(ConversionInfo, DepthDomainValue, (collection, errorMessage) =>
                    {
                        // An empty collection means parsing failed, and the callback's error
                        // message is shown instead.
                        if (collection.Features.Count > 0)
                        {
                            _importModel = new FeatureCollectionImportModel(collection);

                            // Only the first feature's geometry is counted toward the complexity
                            // limit.
                            var polygons = MapObjects.Geometry.LatLonPolygon.FromGeometry(_importModel.ImportedCollection.Features[0].Geometry);
                            int numTriangles = 0;
                            foreach (var p in polygons)
                            {
                                // A polygon with 10 vertices adds (10 − 2) × 3 = 24, so the limit
                                // allows about 1877 such polygons.
                                int t = (p.Vertices.Count() - 2) * 3;
                                numTriangles += t;
                            }
                            if (numTriangles > 45000)
                            {
                                ShowErrorMessage("The surface is too complex. Please simplify the surface and try again.");
                                return;
                            }
                            ValidateTabs();
                            DrawObjectPreview(false);
                            _importModalContent.LoadingBar.gameObject.SetActive(false);
                        }
                        else
                        {
                            ShowErrorMessage(errorMessage);
                        }
                    });
                    break;
                case ImportType.GenericFeature:
                    break;
                case ImportType.DeepLink:
                    break;
                default:
                    // Any import type outside the three listed cases throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void DrawAttributeMap(FeatureCollectionImportModel importObject, List<Feature> features, string[] importedKeys, string[] availableKeys)
        {
            
            // A key counts as identical when KeyExists finds it among the available keys, and only
            // those keys are mapped.
            var identicalKeys = importedKeys.Where(x => KeyExists(x, availableKeys)).ToList();
            var mappableKeys = importedKeys.Where(x => !KeyExists(x, availableKeys)).ToList();
            var availableMappedKeys = availableKeys.ToList();
            foreach (var k in identicalKeys)
            {
                // ContentId gets a fresh GUID when the first feature's DataType property is not
                // Surface; every other identical key maps to itself.
                if (k.Equals("ContentId") &&
                    (string)importObject.ImportedCollection.Features[0].Properties["DataType"] != DataType.Surface.ToString())
                {
                    var guid = Guid.NewGuid();
                    importObject.MapAttributes(k, guid.ToString());
                }
                else
                {
                    importObject.MapAttributes(k, k);   
                }
                
                if(availableMappedKeys.Contains(k)) availableMappedKeys.Remove(k);
            }
        }

        protected override void ClearAttributeMap()
        {
        }

        protected override PreviewState GetState()
        {
            // Uploading is checked first, so any state at or past Uploading in the State order
            // wins even when the data type is valid.
            if (ImportState.Value >= State.Uploading) return PreviewState.Uploading;
            if (DataTypeValid) return PreviewState.Editable;
            if (FileImportValid) return PreviewState.Small;
            return PreviewState.None;
        }

        protected override float GetSize(PreviewState state)
        {
            // AvailableDataTypes always contains Surface here, so the summary tab at index 2
            // always gets the full size. On tab 0 with state Small, neither tab check matches and
            // the result is FeaturePreviewSmallSize.
            if (AvailableDataTypes.Contains(DataType.Surface) &&
                        ActiveTabIndex == 2) return FeaturePreviewFullSize;
            if (ActiveTabIndex == 3) return FeaturePreviewFullSize;
            return state switch
            {
                PreviewState.None => 0,
                PreviewState.Small => FeaturePreviewSmallSize,
                PreviewState.Editable => FeaturePreviewEditableSize,
                PreviewState.Uploading => FeaturePreviewFullSize,
                _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
            };
        }

        public override void Reset()
        {
            // Reset does the same clearing that Init does last.
            ClearAndReset();
        }
    }
}
