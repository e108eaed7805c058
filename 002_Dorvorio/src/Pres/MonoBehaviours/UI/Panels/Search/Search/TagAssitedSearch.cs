/*
 * Drives a tag search panel. Typing in the input field filters tags from several providers, and
 * the matches appear in a TableView, grouped under headers, below an add-all row. Picking a tag
 * creates a ToggleTag chip under ActiveTagsParent and links the tag and the chip to each other.
 * Every add or remove rebuilds the list, so the row checkboxes stay in step with the chips. Init
 * runs lazily on the first UpdateTagList call, and the providers, group icons and add-all row
 * exist only after it. Update resizes the chip area every frame from the number of active tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search.Extensions;
using Dorvorio.Shared.Models.Internal.DataManagement;
using JetBrains.Annotations;
using Mapbox.Unity.Utilities;
using Tacticsoft;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    public class TagAssitedSearch : MonoBehaviour, ITableViewDataSource
    {
        [SerializeField]
        private string[] _activationGroupNames = new string[] { };
        [SerializeField]
        private InputField _tagInput = null;
        [SerializeField]
        private TableView _tableView = null;
        [SerializeField]
        private TagListHeader _tagListHeaderPrefab = null;
        [SerializeField]
        private TagListItem _tagListItemPrefab = null;
        [SerializeField]
        private ToggleTag _toggleTagPrefab = null;
        [SerializeField]
        private Transform _activeTagsParent = null;
        [SerializeField]
        private Toggle _toggleTagListSizeButton = null;
        [SerializeField]
        private GenericTagListContent _addAllDataButtonPrefab = null;

        [Header("Icons")]
        [SerializeField]
        private Sprite _fieldsIcon = null;
        [SerializeField]
        private Sprite _licensesIcon = null;
        [SerializeField]
        private Sprite _facilitiesIcon = null;
        [SerializeField]
        private Sprite _wellboresIcon = null;
        [SerializeField]
        private Sprite _pipelinesIcon = null;
        [SerializeField]
        private Sprite _layersIcon = null;

        /// <summary>
        /// Keeps one filter state per provider registered in Init; UpdateTagList reads its results.
        /// </summary>
        private TagSearch<SearchTag> tagSearch = new TagSearch<SearchTag>();
        private bool _isInitialized = false;
        /// <summary>
        /// Rows backing the TableView; a row's index in this list is its table row number.
        /// </summary>
        private readonly List<ListContent> _currentResults = new List<ListContent>();
        private Sprite[] _groupIcons = null;
        /// <summary>
        /// Built once in Init. The first provider returns these same instances and
        /// AddTagsForDataInView iterates them, so the reference comparisons against active chips'
        /// tags match.
        /// </summary>
        private GroupActivationToggleTag[] _groupActivationTags = null;
        private ListContent _addAllDataButton;

        private InputField TagInput => _tagInput;

        private TableView TableView => _tableView;

        private TagListHeader TagListHeaderPrefab => _tagListHeaderPrefab;

        private TagListItem TagListItemPrefab => _tagListItemPrefab;

        public IEnumerable<ToggleTag> ActiveTags => _activeTags;
        private readonly List<ToggleTag> _activeTags = new List<ToggleTag>();

        private ToggleTag ToggleTagPrefab => _toggleTagPrefab;

        private Transform ActiveTagsParent => _activeTagsParent;

        private Toggle ToggleTagListSizeButton => _toggleTagListSizeButton;

        /// <summary>
        /// Minimum height of the chip area, and its height when the list is closed.
        /// </summary>
        private float _tagListMinSize = 80f;
        private bool _tagListOpen = false;

        private string[] ActivationGroupNames => _activationGroupNames;
        private GenericTagListContent AddAllDataButtonPrefab => _addAllDataButtonPrefab;
        private Sprite FieldsIcon => _fieldsIcon;
        private Sprite LicensesIcon => _licensesIcon;
        private Sprite FacilitiesIcon => _facilitiesIcon;
        private Sprite WellboresIcon => _wellboresIcon;
        private Sprite PipelinesIcon => _pipelinesIcon;
        private Sprite LayersIcon => _layersIcon;

        /// <summary>
        /// Must run before any search. It registers providers, wires the input and table, and
        /// builds the icon array and add-all row.
        /// </summary>
        private void Init()
        {
            _groupActivationTags = GetGroupActivationTags().ToArray();
            var contentManager = AppManagers.Singleton<ContentManager>.Instance;
            var layerManager = AppManagers.Singleton<LayerManager>.Instance;
            // Provider order sets the order of groups in the results, because sources are searched
            // in registration order and GroupBy keeps the order in which keys first appear. The
            // layer lambda builds new LayerToggleTag objects on each call.
            Func<IEnumerable<SearchTag>>[] lambdaTags =
                {
                    () => _groupActivationTags
                    ,() => layerManager.SubLayers.Select(layer => new LayerToggleTag(layer))
                    ,GetTagsFromMapObjects(contentManager.ContentFactory.GetAllObjectsOfType(DataType.Field), TagGrouping.Fields)
                    ,GetTagsFromMapObjects(contentManager.ContentFactory.GetAllObjectsOfType(DataType.Facility), TagGrouping.Facilities)
                    ,GetTagsFromMapObjects(contentManager.ContentFactory.GetAllObjectsOfType(DataType.Licence), TagGrouping.Licences)
                };

            // Each function is wrapped in a provider, so it is called whenever its source resets
            // its filter, not here.
            foreach (var provider in lambdaTags.Select(f => new LambdaTagProvider(f)))
            {
                tagSearch.AddProvider(provider);
            }

            TagInput.onValueChanged.AddListener(OnTagInputChanged);
            // The table then calls the three ITableViewDataSource members below, which read
            // _currentResults.
            TableView.dataSource = this;

            // Must exist before UpdateTagList builds headers, because GetIcon indexes into it.
            CreateGroupIconsArray();

            // The initializer runs only when a new cell is instantiated, so each cell instance
            // gets one click listener, not one more at each reuse.
            _addAllDataButton = new GenericListContent(AddAllDataButtonPrefab, go =>
            {
                go.GetComponent<Button>().onClick.AddListener(AddTagsForDataInView);
            });
            _isInitialized = true;
        }

        private IEnumerable<GroupActivationToggleTag> GetGroupActivationTags()
        {
            return ActivationGroupNames.Select((groupName) => new GroupActivationToggleTag(groupName, groupName));
        }

        /// <summary>
        /// GetAllObjectsOfType is called once, when Init builds the array. The Select is deferred,
        /// so MapObjectSearchTag objects are built only when the wrapped sequence is enumerated.
        /// </summary>
        private static Func<IEnumerable<SearchTag>> GetTagsFromMapObjects(IEnumerable<MapObject> mapObjects, TagGrouping grouping)
        {
            var tags = mapObjects.Select(x => new MapObjectSearchTag(x, grouping));
            return () => new LazyList<SearchTag>(tags);
        }

        private void OnTagInputChanged(string value)
        {
            UpdateTagList();
        }

        /// <summary>
        /// Rebuilds every row from the current input text. For example, two Fields matches and one
        /// Licences match give six rows: add-all, Fields header, two items, Licences header, one
        /// item.
        /// </summary>
        public void UpdateTagList()
        {
            if (!_isInitialized) { Init(); }
            // SearchTags is deferred; the filtering runs when AddRange enumerates the grouped
            // sequence below.
            var tagGroups = tagSearch.SearchTags(TagInput.text).GroupBy((x) => x.TagGrouping);
            _currentResults.Clear();
            // The add-all row is always row 0, even when nothing matches.
            var newResults = tagGroups.SelectMany(CreateListGroup).Prepend(_addAllDataButton);
            _currentResults.AddRange(newResults);
            // Makes the table ask again for the row count, heights and cells.
            TableView.ReloadData();
        }

        private IEnumerable<ListContent> CreateListGroup(IGrouping<TagGrouping, SearchTag> group)
        {
            return group
                .Select(x => new ListItem(TagListItemPrefab, x))
                .Prepend<ListContent>(CreateListHeader(group.Key));
        }

        private ListHeader CreateListHeader(TagGrouping group)
        {
            return new ListHeader(TagListHeaderPrefab, group, GetIcon(group));
        }

        /// <summary>
        /// Row model for the table. Height comes from the prefab's RectTransform, so every row of
        /// one kind has its prefab's height.
        /// </summary>
        private abstract class ListContent
        {
            protected abstract TableViewCell Prefab { get; }
            public abstract TableViewCell GetCell(TableView tableView, TagAssitedSearch tagAssistedSearch);
            public float Height => ((RectTransform)Prefab.transform).rect.height;
        }

        private class ListHeader : ListContent
        {
            private readonly TagListHeader _prefab;
            private readonly TagGrouping _grouping;
            private readonly Sprite _icon;
            protected override TableViewCell Prefab => _prefab;

            public ListHeader(TagListHeader prefab, TagGrouping grouping, Sprite icon)
            {
                _prefab = prefab;
                _grouping = grouping;
                _icon = icon;
            }

            public override TableViewCell GetCell(TableView tableView, TagAssitedSearch tagAssistedSearch)
            {
                // Reuses a pooled cell with the same reuse identifier, or instantiates the prefab.
                // Text and icon are always rewritten, because a pooled cell still shows its
                // previous row.
                var cell = (TagListHeader)tableView.GetReusableCell(_prefab.reuseIdentifier) ?? Instantiate(_prefab);
                cell.Text = _grouping.ToString();
                cell.Icon = _icon;
                return cell;
            }
        }

        private class ListItem : ListContent
        {
            private readonly TagListItem _prefab;
            private readonly SearchTag _tag;
            protected override TableViewCell Prefab => _prefab;

            public ListItem(TagListItem prefab, SearchTag tag)
            {
                _prefab = prefab;
                _tag = tag;
            }

            public override TableViewCell GetCell(TableView tableView, TagAssitedSearch tagAssistedSearch)
            {
                // Tag is assigned first; its setter sets the checkbox from whether the tag already
                // has a chip.
                var cell = (TagListItem)tableView.GetReusableCell(_prefab.reuseIdentifier) ?? Instantiate(_prefab);
                cell.Tag = _tag;
                cell.Name = _tag.Token;
                cell.TagAssistedSearch = tagAssistedSearch;
                return cell;
            }
        }

        private class GenericListContent : ListContent
        {
            private readonly Action<GameObject> _initializer;
            protected sealed override TableViewCell Prefab { get; }

            public GenericListContent(GenericTagListContent prefab, Action<GameObject> initializer)
            {
                Prefab = prefab;
                _initializer = initializer;
            }

            public override TableViewCell GetCell(TableView tableView, TagAssitedSearch tagAssistedSearch)
            {
                // Unlike the other rows, nothing is rewritten on reuse; only a fresh instance goes
                // through the initializer.
                var cell = tableView.GetReusableCell(Prefab.reuseIdentifier);
                if (cell == null)
                {
                    cell = Instantiate(Prefab);
                    _initializer(cell.gameObject);
                }
                return cell;
            }
        }

        /// <summary>
        /// Calls the stored function on every GetTags call, so each reset sees whatever the
        /// function returns at that moment.
        /// </summary>
        private class LambdaTagProvider : ITagProvider<SearchTag>
        {
            private readonly Func<IEnumerable<SearchTag>> _tagGetter;

            public LambdaTagProvider(Func<IEnumerable<SearchTag>> tagGetter)
            {
                _tagGetter = tagGetter;
            }

            public IEnumerable<SearchTag> GetTags()
            {
                return _tagGetter();
            }
        }

        int ITableViewDataSource.GetNumberOfRowsForTableView(TableView tableView)
        {
            return _currentResults.Count;
        }

        float ITableViewDataSource.GetHeightForRowInTableView(TableView tableView, int row)
        {
            return _currentResults[row].Height;
        }

        TableViewCell ITableViewDataSource.GetCellForRowInTableView(TableView tableView, int row)
        {
            return _currentResults[row].GetCell(tableView, this);
        }

        /// <summary>
        /// Creates a new chip on every call. Callers check first that the tag has no chip:
        /// TagListItem checks ToggleTag, and AddTagsForDataInView checks _activeTags.
        /// </summary>
        public void AddActiveTag(SearchTag tag)
        {
            var toggleTag = Instantiate(ToggleTagPrefab, ActiveTagsParent);
            toggleTag.Tag = tag;
            toggleTag.TagAssistedSearch = this;
            _activeTags.Add(toggleTag);

            // Back-link that TagListItem reads to tick its checkbox and to guard against a second
            // add.
            tag.ToggleTag = toggleTag;

            // Refreshes the rows so the visible checkboxes reflect the new chip.
            UpdateTagList();
        }

        public void RemoveActiveTag(SearchTag tag)
        {
            // If no chip holds this tag, Find returns null and the overload below throws
            // ArgumentNullException.
            RemoveActiveTag(_activeTags.Find((x) => x.Tag == tag));
        }

        public void RemoveActiveTag(ToggleTag tag)
        {
            if (tag == null) { throw new ArgumentNullException(nameof(tag)); }
            // The link is cleared before the chip is destroyed, so list rows stop treating the tag
            // as active.
            tag.Tag.ToggleTag = null;
            _activeTags.Remove(tag);
            Destroy(tag.gameObject);

            UpdateTagList();
        }

        [UsedImplicitly]
        public void RemoveAllActiveTags()
        {
            // The list is only read inside the loop and is cleared afterwards, which avoids
            // changing the collection while it is being enumerated.
            foreach (var tag in _activeTags)
            {
                tag.Tag.ToggleTag = null;
                Destroy(tag.gameObject);
            }

            _activeTags.Clear();

            UpdateTagList();
        }

        [UsedImplicitly]
        public void AddTagsForDataInView()
        {
            // For each group tag without a chip, adds one if at least one object in that group has
            // its position, converted by ToVector2xz, inside the map camera's rectangle. Each add
            // also rebuilds the list.
            var cameraRect = CameraManager.Instance.MapCamera.GetCameraRect();
            foreach (var tag in _groupActivationTags)
            {
                if (_activeTags.All(x => x.Tag != tag))
                {
                    if (GroupActivation.GetObjectsInGroup(tag.GroupName).Any(x => cameraRect.Contains(x.transform.position.ToVector2xz())))
                    {
                        AddActiveTag(tag);
                    }
                }
            }
        }

        private void CreateGroupIconsArray()
        {
            // GetIcon uses the numeric value of TagGrouping as the index, so this order must match
            // the enum values.
            _groupIcons = new[]
            {
                LayersIcon,
                FieldsIcon,
                FacilitiesIcon,
                LicensesIcon
            };
        }

        private Sprite GetIcon(TagGrouping group)
        {
            var index = (int) group;
            // With four icons, any grouping value outside 0 to 3 throws instead of returning a
            // wrong icon.
            if (index < 0 || index >= _groupIcons.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(group));
            }
            return _groupIcons[index];
        }

        /// <summary>
        /// Only stores the state; Update reapplies the size every frame as well.
        /// </summary>
        public void ToggleListOpen(Toggle toggle)
        {
            _tagListOpen = toggle.isOn;

            SetListSize(_tagListOpen);

        }

        /// <summary>
        /// Open moves the toggle button down by the computed height and gives the chip container
        /// that height, at a fixed width of 400. Closed uses the minimum height for both.
        /// </summary>
        void SetListSize(bool open)
        {
            if (open)
            {
                ToggleTagListSizeButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -ToggleTagsHeight());
                ActiveTagsParent.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(400f, ToggleTagsHeight());
            }
            else
            {
                ToggleTagListSizeButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -_tagListMinSize); ;
                ActiveTagsParent.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(400f, _tagListMinSize);
            }

        }

        float ToggleTagsHeight()
        {

            // Three chips per row at 40 units per row, never less than the minimum. For example, 7
            // tags give ceil(7/3) = 3 rows, or 120; 4 tags give 80; 0 tags give 0, which is raised
            // to 80.
            float height = (int)Math.Ceiling(ActiveTags.Count() / 3f) * 40;
            height = height < _tagListMinSize ? _tagListMinSize : height;

            return height;
        }

        public void Update()
        {
            // The size toggle shows only when there are more than 6 tags, that is, more than the
            // two rows that fit in the minimum height.
            ToggleTagListSizeButton.gameObject.SetActive(ActiveTags.Count() > 6);
            SetListSize(_tagListOpen);
        }
    }
}
