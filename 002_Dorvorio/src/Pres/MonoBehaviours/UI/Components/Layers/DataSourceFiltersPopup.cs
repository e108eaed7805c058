/*
 * A popup lets the user narrow a set of data sources by share level, source name and data type,
 * and reports each change as a DataSourceFilter. Init sets the selection modes and routes all
 * three list inputs' change events to one handler. InitSources then fills the lists from the
 * loaded sources and restores an applied filter while a pause flag mutes that handler.
 * FilterChanged rebuilds the whole filter from the current selections and passes it to
 * OnFilterChanged, which is cleared on hide, so a caller must assign it again after each hide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layers
{
    public class DataSourceFiltersPopup : PopupPanel
    {
        [Header("Permissions")]
        [SerializeField] private TMP_Text _permissionsHeader;
        [SerializeField] private ListSelectionInput.ListSelectionInput _permissionsInput;
        
        [Header("Sources")]
        [SerializeField] private TMP_Text _sourcesHeader;
        [SerializeField] private ListSelectionInput.ListSelectionInput _sourcesInput;
        
        [Header("Data types")]
        [SerializeField] private TMP_Text _dataTypesHeader;
        [SerializeField] private DataTypeSelectionInput _dataTypeInput;

        public Action<DataSourceFilter> OnFilterChanged;
        public const string MissingSourceText = "Not set";

        /// <summary>
        /// True only while InitSources rebuilds the lists, so selection events raised by its
        /// Clear/SetLayout/SetSelected calls are not reported as user changes.
        /// </summary>
        private bool _pauseFilterChanged;

        public override void Init()
        {
            // Permissions allow one level or none; sources and data types allow several at once.
            _permissionsInput.SetSelectionType(SelectionType.SingleAndNone);
            _sourcesInput.SetSelectionType(SelectionType.Multiple);
            _dataTypeInput.SetSelectionType(SelectionType.Multiple);
            
            _permissionsInput.OnSelectionChanged += _ => FilterChanged();
            _sourcesInput.OnSelectionChanged += _ => FilterChanged();
            _dataTypeInput.OnSelectionChanged += _ => FilterChanged();

            OnHide += () => { OnFilterChanged = null; };
        }

        public void InitSources(IEnumerable<Core.DataLayer.DataSource> dataSources, DataSourceFilter appliedFilter)
        {
            _pauseFilterChanged = true;
            // Materialises the sequence once, because it is enumerated twice below.
            var sources = dataSources as Core.DataLayer.DataSource[] ?? dataSources.ToArray();

            // Two sources whose sublayers share a type yield that type once; the list is sorted by
            // display name.
            var dataTypes = sources
                .SelectMany(d => d.SubLayers.Select(l => l.DataTypeInfo.Type))
                .Distinct()
                .OrderBy(dt => dt.Name())
                .ToArray();
            _dataTypeInput.SetLayout(dataTypes);
            _dataTypeInput.SetSelected(appliedFilter.DataTypes);
            // Each section is hidden when it has nothing to choose from.
            _dataTypeInput.gameObject.SetActive(dataTypes.Length > 0);

            // When several data sources report the same key, only the first entry is kept, and
            // only the keys become labels.
            var sourceIcons = sources
                .SelectMany(d => d.GetSources())
                .GroupBy(kvp => kvp.Key)
                .Select(g => g.First())
                .OrderBy(o => o.Key)
                .ToArray();
            _sourcesInput.ClearSelection();
            _sourcesInput.SetLayout(sourceIcons.Select(x => x.Key));
            // Each applied source is matched to a label built from the loaded sources; a source
            // no longer loaded is skipped.
            _sourcesInput.SetSelected(appliedFilter.Sources
                .Where(s => _sourcesInput.LayoutItems.Any(p => p.Label == s))
                .Select(s => _sourcesInput.LayoutItems.First(p => p.Label == s)));
            _sourcesInput.gameObject.SetActive(sourceIcons.Length > 0);

            var shareLevels = new[] { ShareLevel.Admin, ShareLevel.Edit, ShareLevel.View };
            _permissionsInput.ClearSelection();
            _permissionsInput.SetLayout(shareLevels.Select(s => s.ToString()));
            // Every applied level must be Admin, Edit or View, or First throws.
            _permissionsInput.SetSelected(appliedFilter.ShareLevels.Select(s => 
                _permissionsInput.LayoutItems.First(p => p.Label == s.ToString())));
            
            _pauseFilterChanged = false;
        }
        
        protected override void SetTheme2(IUiStyle style)
        {
            // Headers are styled as regular text; each input styles itself.
            new[] { _permissionsHeader, _sourcesHeader, _dataTypesHeader }
                .StyleText(TextType.Regular);
            
            _permissionsInput.SetTheme(style);
            _sourcesInput.SetTheme(style);
            _dataTypeInput.SetTheme(style);
        }

        private void FilterChanged()
        {
            if (_pauseFilterChanged) return;
            
            var sources = _sourcesInput.Selection.Select(p => p.Label);
            var dataType = _dataTypeInput.Selection;
            // Labels are parsed back to ShareLevel, with View passed as the fallback value.
            var levels = _permissionsInput.Selection.Select(p => p.Label.ParseEnum<ShareLevel>(ShareLevel.View));
            // ToArray snapshots the lazy selections, so the emitted filter does not follow later
            // changes.
            var filter = new DataSourceFilter(sources.ToArray(), dataType.ToArray(), levels.ToArray());
            OnFilterChanged?.Invoke(filter);
        }
    }

    public struct DataSourceFilter
    {
        public string[] Sources;
        public DataType[] DataTypes;
        public ShareLevel[] ShareLevels;
        
        public DataSourceFilter(string[] sources, DataType[] dataTypes, ShareLevel[] shareLevels)
        {
            Sources = sources;
            DataTypes = dataTypes;
            ShareLevels = shareLevels;
        }

        /// <summary>
        /// Zero-length arrays rather than nulls let InitSources enumerate each field of an empty
        /// filter.
        /// </summary>
        public static DataSourceFilter Empty => 
            new DataSourceFilter(Array.Empty<string>(), Array.Empty<DataType>(), Array.Empty<ShareLevel>());
    }
}
