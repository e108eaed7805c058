/*
 * Resolves asset owners, redraws the selected assets, and handles Excel export and scenario save
 * and apply for the portfolio view modal. Owner lookup splits the assets into chunks of
 * _maxChunkSize, requests each chunk through the web client, and merges the chunk maps.
 * OnOwnersLoaded attaches each resolved owner to the share states of the matching asset and
 * retries the missing ones one at a time. Drawing updates headers and stacking, and refreshes
 * licensees and redraws only once no asset is still loading. ApplyPendingScenario copies a pending
 * scenario into the UI and then clears it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using MainCanvasUtility = Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    public partial class PortfolioViewModal : ModalBase
    {
        private void OnOwnersLoaded(int requestSessionId, Dictionary<ContentIdentifier, ContentIdentifier> ownershipRefToOwner)
        {
            // A callback whose session id differs from _sessionId is dropped, so a response to an
            // earlier request cannot overwrite current state.
            if(requestSessionId != _sessionId) return;
            
            // A null or empty map counts as a full failure: the loading flag is cleared, the error
            // is raised, and no owner is assigned.
            if (ownershipRefToOwner == null || ownershipRefToOwner.Count == 0)
            {
                _isLoadingOwnershipOwners.Value = false;
                _hasOwnershipOwnerError = true;
                RefreshModalError();
                return;
            }
            
            // The first pass only records keys with a null owner, by name, into
            // _assetsWithMissingOwners. The error flag ends up true if at least one owner is
            // missing.
            bool error = false;
            foreach (KeyValuePair<ContentIdentifier, ContentIdentifier> keyValuePair in ownershipRefToOwner)
            {
                if (keyValuePair.Value == null)
                {
                    error = true;
                    _assetsWithMissingOwners.Add(keyValuePair.Key.Name);
                }
            }
            _hasOwnershipOwnerError = error;

            foreach (KeyValuePair<ContentIdentifier, ContentIdentifier> refToOwner in ownershipRefToOwner)
            {
                if (refToOwner.Value != null)
                {
                    // Assets are matched on ContentId alone. Assets without share data are
                    // skipped, so they get no owner.
                    AssetData asset = _assetData.FirstOrDefault(a => a.Asset.ContentId == refToOwner.Key.ContentId);
                    if (asset != null && asset.HasShareData)
                    {
                        // The same owner identifier, carrying name, id, content type and data
                        // type, is assigned to every licence of the asset.
                        MapObjectIdentifier owner = new MapObjectIdentifier(refToOwner.Value.Name, refToOwner.Value.ContentId, refToOwner.Value.ContentType, refToOwner.Value.DataType);
                        foreach (LicenseesState licence in asset.Shares)
                        {
                            licence.AssignParentOwner(owner);
                        }
                    }
                }
                else
                {
                    // Each asset whose owner came back null is requested again on its own.
                    RetrySingleGetOwnerForAsset(refToOwner.Key);
                }
            }
            // The error display is refreshed before the loading flag is cleared.
            RefreshModalError();
            _isLoadingOwnershipOwners.Value = false;
        }
        
        private void RetrySingleGetOwnerForAsset(ContentIdentifier assetToRetry)
        {
            // A null owner is ignored. The asset then stays in the missing set and the error flag
            // keeps its value. On success, shares are assigned as in OnOwnersLoaded, the name is
            // removed, and the error flag is recomputed from the names still missing.
            SessionManager.Instance.WebClient.GetOwnerForAsset(assetToRetry, owner =>
            {
                if (owner != null)
                {
                    AssetData asset = _assetData.FirstOrDefault(a => a.Asset.ContentId == assetToRetry.ContentId);
                    if (asset != null && asset.HasShareData)
                    {
                        MapObjectIdentifier ownerIdentifier = new MapObjectIdentifier(owner.Name, owner.ContentId, owner.ContentType, owner.DataType);
                        foreach (LicenseesState licence in asset.Shares)
                        {
                            licence.AssignParentOwner(ownerIdentifier);
                        }
                    }
                    
                    if (_assetsWithMissingOwners.Contains(assetToRetry.Name))
                    {
                        _assetsWithMissingOwners.Remove(assetToRetry.Name);
                    }
                    
                    _hasOwnershipOwnerError = _assetsWithMissingOwners.Count > 0;
                    RefreshModalError();
                }
            });
        }

        /// <summary>
        /// Each callback-based chunk request is wrapped in a TaskCompletionSource so that all
        /// chunks can be awaited together. For example, 250 assets with a chunk size of 100 start
        /// at 0, 100 and 200, giving chunks of 100, 100 and 50. An empty array sends no request and
        /// returns an empty map.
        /// </summary>
        private async Task<Dictionary<ContentIdentifier, ContentIdentifier>> GetOwnersForMultipleAssetsAsync(ContentIdentifier[] assets)
        {
            Dictionary<ContentIdentifier, ContentIdentifier> allResults = new();

            List<Task<Dictionary<ContentIdentifier, ContentIdentifier>>> chunkTasks = new();
            // _maxChunkSize must be positive, otherwise i never advances.
            for (int i = 0; i < assets.Length; i += _maxChunkSize)
            {
                ContentIdentifier[] chunk = assets.Skip(i).Take(_maxChunkSize).ToArray();
                TaskCompletionSource<Dictionary<ContentIdentifier, ContentIdentifier>> tcs = new();
                chunkTasks.Add(tcs.Task);
                // chunk is declared inside the loop, so each callback logs its own chunk.
                SessionManager.Instance.WebClient.GetOwnersForMultipleAssets(chunk, (success, ownershipMap) =>
                {
                    if (success && ownershipMap != null)
                    {
                        tcs.TrySetResult(ownershipMap);
                    }
                    else
                    {
                        Debug.LogError($"Failed to get bulk owner data for a chunk of {chunk.Length} assets.");
                        string failedAssetsInChunk = string.Join(", ", chunk.Select(a => a.ContentId));
                        Debug.LogError("Failed assets in chunk: " + failedAssetsInChunk);
                        // A failed chunk completes with an empty map rather than a fault.
                        // Task.WhenAll therefore still resolves and the other chunks' results are
                        // kept, while the failed chunk's assets are simply absent from the merged
                        // map.
                        tcs.TrySetResult(new Dictionary<ContentIdentifier, ContentIdentifier>());
                    }
                });
            }

            Dictionary<ContentIdentifier, ContentIdentifier>[] results = await Task.WhenAll(chunkTasks);

            foreach (Dictionary<ContentIdentifier, ContentIdentifier> res in results)
            {
                foreach (KeyValuePair<ContentIdentifier, ContentIdentifier> keyValuePair in res)
                {
                    // If a key appears in more than one chunk result, the first one kept wins.
                    if (!allResults.ContainsKey(keyValuePair.Key))
                        allResults.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }

            return allResults;
        }

        /// <summary>
        /// Returns true when _assetData is empty.
        /// </summary>
        private bool AllAssetsHasData()
        {
            foreach (AssetData asset in _assetData)
            {
                if (asset.IsLoading) return false;   
            }

            return true;
        }
        
        /// <summary>
        /// Defers the redraw to a later frame through InputHandler under a fixed id. It keeps the
        /// existing plot data because resetPlot is false.
        /// </summary>
        private void DirtyLoadSelectedAssets() =>
            InputHandler.Instance.CallNextFrameId("ProductionProfileModal_DirtyLoadSelectedAssets", DrawAssetSelection);
        
        private void DrawAssetSelection()
        {
            DrawAssets(_assetData, resetPlot: false);
        }
        
        private void DrawAssets(AssetData[] assets, bool resetPlot)
        {
            // The long header detail is the asset names joined with commas.
            string gottenDetail = string.Join(", ", assets.Select(f => f.Asset.Name));
            
            // Counts are listed in a fixed order of solar, wind and BESS, with commas only between
            // the types present. For example, 2 solar farms and 1 BESS project give "2 <solar
            // name>, 1 <BESS name>", where each name comes from DataTypeExtensions.Name with the
            // count passed in. Other data types add nothing, so the result may be empty.
            string GetShortHeader()
            {
                bool hasSolarFarm = assets.HasAny(f => f.Asset.DataType == DataType.SolarFarm);
                bool hasWindFarm = assets.HasAny(f => f.Asset.DataType == DataType.WindFarm);
                bool hasBessProject = assets.HasAny(f => f.Asset.DataType == DataType.BessProject);

                string shortHeader = string.Empty;

                if (hasSolarFarm)
                {
                    int solarFarmCount = assets.Count(f => f.Asset.DataType == DataType.SolarFarm);
                    shortHeader += $"{solarFarmCount} {DataTypeExtensions.Name(DataType.SolarFarm, false, solarFarmCount)}";
                }

                if (hasWindFarm)
                {
                    if (hasSolarFarm) shortHeader += ", ";
                    int windFarmCount = assets.Count(f => f.Asset.DataType == DataType.WindFarm);
                    shortHeader += $"{windFarmCount} {DataTypeExtensions.Name(DataType.WindFarm, false, windFarmCount)}";
                }

                if (hasBessProject)
                {
                    if (hasSolarFarm || hasWindFarm) shortHeader += ", ";
                    int bessProjectCount = assets.Count(f => f.Asset.DataType == DataType.BessProject);
                    shortHeader += $"{bessProjectCount} {DataTypeExtensions.Name(DataType.BessProject, false, bessProjectCount)}";
                }
                
                return shortHeader;
            }

            string shortHeader = GetShortHeader();
            
            TrySetLongHeader(gottenDetail, shortHeader);
            
            // The legend selection is saved before the stacking options are rebuilt.
            SaveLegendSelection();
            
            RefreshStackingOptions();

            // An applied scenario keeps its rendered stacking. Otherwise a single asset is stacked
            // Linear and several assets are stacked by Company.
            int refreshedActiveStackingType = _hasScenarioApplied ? (int)_renderedStackingType : SingleAssetView ? (int)DataStackingType.Linear : (int)DataStackingType.Company;
            _stackByGroup.Value = refreshedActiveStackingType;
            
            DirtyStacking();
            
            // Existing plot data is cleared only when the caller asks for it.
            if(resetPlot)
                ClearPlotData();

            // While any asset is still loading, the method stops here. By then the headers and
            // stacking are already updated, but licensees and the plot wait for a later call.
            if (!AllAssetsHasData()) return;

            RefreshLicensees();
            
            DirtyRedrawPlot();
        }
        
        private void RefreshLicensees()
        {
            // Dictionary.Add throws on a repeated key, so _assetData must hold each asset only
            // once.
            Dictionary<MapObjectIdentifier, LicenseesState[]> assetShareData = new Dictionary<MapObjectIdentifier, LicenseesState[]>();
            foreach (AssetData a in _assetData)
            {
                assetShareData.Add(a.Asset, a.Shares);
            }
            _licenceesUi.InitOwnership(assetShareData, _availableOwnershipSets);
            
            // The stacking is refreshed and the plot redrawn here only when stacking is by
            // licensee, because only then do the ownership changes alter the groups.
            if (ActiveStackingType == DataStackingType.Licensee)
            {
                RefreshStacking();
                DirtyRedrawPlot();
            }
        }

        private void ExportExcel()
        {
            // NPV is refreshed before the discount rate is read for the export.
            TryRefreshNPV();
            
            // On the RNR tab the export uses the reference year range. Otherwise it uses the
            // current x scale of the main plot.
            FloatRange yearRange = (FloatRange)(_isRnrTab ? _referenceYearRange.Value : _mainPlotRenderer.ActiveScaleX);
            Debug.Log($"ExportExcel: yearRange: {yearRange}");
            
            // The rate is exported as entered, so a fractional percent such as 0.075 is kept.
            double discountRate = this.NPVDiscountRate;
            
            // The callback receives the saved file path on success, or an error message on
            // failure.
            DataManagerFactory.GetPortfolioManager().ExportScenarioToExcel(
                this._assetData,
                yearRange,
                this._jallatorProperties,
                discountRate,
                (success, pathOrMessage) =>
                {
                    if (success)
                    {
                        string filePath = pathOrMessage;
                        // The popup action opens the folder that contains the file, not the file
                        // itself, through the shell.
                        string directoryPath = Path.GetDirectoryName(filePath);
                        
                        UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage("File saved successfully", MainCanvasUtility.ActionType.OpenFolder, () =>
                        {
                            ProcessStartInfo startInfo = new ProcessStartInfo
                            {
                                FileName = directoryPath,
                                UseShellExecute = true,
                                Verb = "open"
                            };
                            Process.Start(startInfo);
                        });
                    }
                    else
                    {
                        // The failure text from the export is shown directly to the user.
                        UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage("Save file failed: " + pathOrMessage, MainCanvasUtility.ActionType.None, null);
                    }
                }
            );
        }

        private void SaveCurrentScenario(string scenarioName, string scenarioDescription)
        {
            // The loading state stays on until the save callback runs. The overlay is then hidden
            // whether the save succeeded or failed.
            _overlay.SetSaveScenarioIsLoading(true);
            DataManagerFactory.GetPortfolioManager().SaveScenario(scenarioName, scenarioDescription, GetCurrentViewSettings(), success =>
            {
                _overlay.SetSaveScenarioIsLoading(false);
                // On failure the popup shows a Retry action, but its callback is null.
                UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage(success? $"Successfully saved scenario:\n{scenarioName}" :$"Failed saving scenario:\n{scenarioName}", success ? MainCanvasUtility.ActionType.None : MainCanvasUtility.ActionType.Retry, null);
                _overlay.Hide();
            });
        }

        private void ApplyPendingScenario()
        {
            // With no pending scenario, the plot is only marked initialized.
            if (!HasPendingScenario)
            {
                _isPlotInitialized.Value = true;
                return;
            }
            ScenarioIsLoading = false;
            
            this._licenceesUi.ApplySettings(this._pendingScenario.Settings.Ownership);

            // The ownership settings are applied before the hierarchy. A count of missing profiles
            // builds the message: 1 gives "1 profile is not included... It's either", and 3 gives
            // "3 profiles are not included... They're either".
            PortfolioViewHierarchy.ApplySettingsResult applyResult = this._hierarchy.ApplySettings(this._pendingScenario.Settings.Hierarchy);
            if (applyResult.MissingProfilesCount > 0)
            {
                string profile = applyResult.MissingProfilesCount == 1 ? "profile is not" : "profiles are not";
                string pronoun = applyResult.MissingProfilesCount == 1 ? "It's" : "They're";
                UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"{applyResult.MissingProfilesCount} {profile} included in this scenario.\n{pronoun} either deleted, moved, or you don't have access", MainCanvasUtility.ActionType.None, null);
            }
            Debug.Log("hierarchy applying result: "+applyResult);
            
            // Each end of the year range is locked only when the scenario stores a custom value
            // for it. A stored value replaces only its own end of the reference range and keeps
            // the other end.
            this._yearRangeState.LockedFrom = this._pendingScenario.Settings.CustomYearFrom.HasValue;
            this._yearRangeState.LockedTo = this._pendingScenario.Settings.CustomYearTo.HasValue;
            
            if (this._pendingScenario.Settings.CustomYearFrom.HasValue)
            {
                this._yearRangeState.LockedFromValue = this._pendingScenario.Settings.CustomYearFrom.Value;
                this._referenceYearRange.Value =
                    new (this._yearRangeState.LockedFromValue.Value, this._referenceYearRange.Value.To);
            }

            if (this._pendingScenario.Settings.CustomYearTo.HasValue)
            {
                this._yearRangeState.LockedToValue = this._pendingScenario.Settings.CustomYearTo.Value;
                this._referenceYearRange.Value =
                    new (this._referenceYearRange.Value.From, this._yearRangeState.LockedToValue.Value);
            }

            Debug.Log($"ApplyPendingScenario: tab: {_pendingScenario.Settings.Tab}");
            // The scenario stores the rate as a fraction, and the input shows it as a percent:
            // 0.075 becomes "7.5".
            this._npvDiscountRateInput.text = $"{this._pendingScenario.Settings.NpvDiscountRate * 100}";
            
            this._npvShowAllYearsToggle.isOn = this._pendingScenario.Settings.NpvAllYears;

            // After the pending scenario is cleared, _hasScenarioApplied makes DrawAssets keep the
            // rendered stacking instead of choosing Linear or Company.
            ClearPendingScenario();
            
            _hasScenarioApplied = true;
            _isPlotInitialized.Value = true;
        }
    }
}
