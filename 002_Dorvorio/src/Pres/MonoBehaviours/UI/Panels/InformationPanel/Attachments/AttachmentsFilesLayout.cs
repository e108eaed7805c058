/*
 * Shows a searchable, sortable list of file rows for an attachments panel, with one pooled
 * InfoPanelFileItem per document content id. InitBase must run first, because it stores the drawer
 * that every count refresh writes to and wires the sort buttons and the search field.
 * InitMapObject should come before InitFiles, since each row is initialised with the stored map
 * object, which stays null until then. InitFiles reconciles the rows with the incoming documents,
 * then reapplies the current search filter and sort order. Searching and sorting only toggle row
 * activity and reorder siblings under the content transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.Media;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments
{
    public class AttachmentsFilesLayout : MonoBehaviour
    {
        [SerializeField] private RectTransform _topContent;
        [SerializeField] private TMP_InputField _searchInputField;
        [SerializeField] private Button _resetSearchButton;
        [Space]
        [SerializeField] private RectTransform _headerRow = null;
        [SerializeField] private TMP_Text _fileNameHeader;
        [SerializeField] private TMP_Text _tagHeader;
        [SerializeField] private TMP_Text _sourceHeader;
        [SerializeField] private Button _fileNameSortButton;
        [SerializeField] private Button _tagSortButton;
        [SerializeField] private Button _sourceSortButton;
        [Space]
        [SerializeField] private RectTransform _content = null;
        [SerializeField] private RectTransform _addFileButtonContainer = null;
        [Header("Prefab")]
        public InfoPanelFileItem _fileUiPrefab = null;

        /// <summary>
        /// Rows keyed by document ContentId; this dictionary is the single record of which rows are
        /// live, and it drives counting, searching and sorting.
        /// </summary>
        private readonly Dictionary<Guid, InfoPanelFileItem> _files = new Dictionary<Guid, InfoPanelFileItem>();
        private Core.Utils.Pool<InfoPanelFileItem> _fileItemPool;
        /// <summary>
        /// Pool is created lazily on first use, with a factory that instantiates the prefab under
        /// _content and callbacks that activate and deactivate a row's GameObject.
        /// </summary>
        private Core.Utils.Pool<InfoPanelFileItem> FileItemPool => _fileItemPool ?? (_fileItemPool = new Core.Utils.Pool<InfoPanelFileItem>(
            () => Instantiate(_fileUiPrefab, _content), t => t.gameObject.SetActive(true), t => t.gameObject.SetActive(false)));

        private SortType _sortType;
        private bool _reverseSort;

        private AttachmentSectionDrawer _drawer;
        private MapObject _mapObject;

        /// <summary>
        /// Builds a new array on every read, in dictionary order rather than display order.
        /// </summary>
        public string[] ExistingFileNames => _files.Values.Select(i => i.FileName).ToArray();

        /// <summary>
        /// Static, so the popup is looked up once and then shared by every instance of this layout.
        /// </summary>
        private static OptionsPopup _optionsPopup;
        private static OptionsPopup OptionsPopup => _optionsPopup ??
                (_optionsPopup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>());


        public void InitBase(AttachmentSectionDrawer drawer)
        {
            _drawer = drawer;

            _fileNameSortButton.onClick.AddListener(() => SetSorting(SortType.FileName));
            _tagSortButton.onClick.AddListener(() => SetSorting(SortType.Tag));
            _sourceSortButton.onClick.AddListener(() => SetSorting(SortType.Source));
            
            _searchInputField.onValueChanged.AddListener(SearchFiles);
            _resetSearchButton.onClick.AddListener(ResetSearchFiles);
            
            // Starts in the empty state, hiding search and headers until InitFiles supplies
            // documents.
            SetHasData(false);
            RefreshDataCount();
        }

        public void InitMapObject(MapObject mapObject)
        {
            _mapObject = mapObject;
        }

        public void InitFiles(DocumentReferenceFull[] dataFiles)
        {
            // The three callbacks handed to SyncCollection create and register a row for an id,
            // remove one through RemoveFile, or re-initialise an existing row with the matching
            // incoming document.
            dataFiles.Select(f => f.ContentId).SyncCollection(_files.Keys, fileId =>
            {
                var dataFile = dataFiles.First(f => f.ContentId == fileId);
                var fileUi = FileItemPool.Get().Init(new InfoPanelFile(dataFile), _mapObject, OptionsPopup);
                fileUi.transform.SetParent(_content);
                fileUi.transform.localScale = Vector3.one;
                // Lets a row remove itself; RemoveFile clears this hook again before pooling the
                // row.
                fileUi.OnDeleted = () => DeleteSingleFileItem(fileUi);
                _files.Add(dataFile.ContentId, fileUi);
            }, RemoveFile, fileId =>
            {
                var fileUi = _files[fileId];
                var dataFile = dataFiles.First(f => f.ContentId == fileId);
                fileUi.Init(new InfoPanelFile(dataFile), _mapObject, OptionsPopup);
            }, null);

            SetHasData(dataFiles.HasContent());
            RefreshDataCount();
            // Reapplied so added or re-initialised rows obey the search text already typed.
            SearchFiles(_searchInputField.text);
            // Runs last so new rows take their sorted place and the add-file button stays at the
            // bottom.
            RefreshDataFilesOrder();
        }

        private void DeleteSingleFileItem(InfoPanelFileItem item)
        {
            RemoveFile(item.Doc.ContentId);
            SetHasData(_files.Count > 0);
            RefreshDataCount();
            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
        }

        private void RemoveFile(Guid fileId)
        {
            var fileUi = _files[fileId];
            // Cleared before returning to the pool so a reused row cannot call back into a closure
            // for a document it no longer shows.
            fileUi.OnDeleted = null;
            FileItemPool.Return(fileUi);
            _files.Remove(fileId);
        }

        public void SetTheme(IUiStyle style)
        {
            _searchInputField.StyleInputField(style);
            _resetSearchButton.SetSelectableColors(SelectableStyle.Icon);
            new []{_fileNameHeader, _tagHeader, _sourceHeader}.StyleText(TextType.Menu);
            foreach (var button in new [] { _fileNameSortButton, _tagSortButton, _sourceSortButton})
            {
                
            }
        }

        private void ResetSearchFiles()
        {
            _searchInputField.text = string.Empty;
            SearchFiles(string.Empty);
        }

        private void SearchFiles(string search)
        {
            // Whitespace-only text counts as empty and shows every row.
            var empty = search.IsNullOrWhitespace();
            _resetSearchButton.gameObject.SetActive(!empty);
            if (empty)
            {
                foreach (var file in _files.Values) file.gameObject.SetActive(true);
            }
            else
            {
                // Case-insensitive substring match on the file name; for example, "Rep" lowercases
                // to "rep" and matches "Report.pdf".
                var toLower = search.ToLower();
                foreach (var pair in _files)
                {
                    pair.Value.gameObject.SetActive(pair.Value.FileName.ToLower().Contains(toLower));
                }
            }

            // Forces the layout to recalculate now, so hidden rows collapse in the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
        }

        private void SetSorting(SortType type)
        {
            // Clicking the active column toggles direction, and clicking another column resets to
            // ascending. For example, FileName ascending, then FileName gives descending, then Tag
            // gives Tag ascending.
            if (type == _sortType) _reverseSort = !_reverseSort; else _reverseSort = false;
            _sortType = type;
            RefreshDataFilesOrder();
        }

        private void RefreshDataFilesOrder()
        {
            void SetSortButton(Button button, SortType sort)
            {
                // Expects the arrow icon to be the button's second child; a y scale of -1 flips it
                // to show descending order.
                var arrow = button.transform.GetChild(1).gameObject;
                arrow.SetActive(sort == _sortType);
                arrow.transform.localScale = new Vector3(1, _reverseSort ? -1 : 1, 1);
            }
            
            SetSortButton(_fileNameSortButton, SortType.FileName);
            SetSortButton(_tagSortButton, SortType.Tag);
            SetSortButton(_sourceSortButton, SortType.Source);
            
            // Moving each row to the end, in sorted sequence, leaves the children of _content in
            // sorted order.
            foreach (var item in GetSorted())
            {
                item.transform.SetAsLastSibling();
            }
            _addFileButtonContainer.SetAsLastSibling();
        }

        private IEnumerable<InfoPanelFileItem> GetSorted()
        {
            switch (_sortType)
            {
                // FileType has no sort button here, so it is reached only if _sortType is set to
                // it elsewhere.
                case SortType.FileName:
                    return _reverseSort 
                        ? _files.OrderByDescending(p => p.Value.FileName).Select(p => p.Value) 
                        : _files.OrderBy(p => p.Value.FileName).Select(p => p.Value);
                case SortType.Source:
                    return _reverseSort 
                        ? _files.Select(x => x.Value).OrderByDescending(v => v.Doc.Source) 
                        : _files.Select(x => x.Value).OrderBy(v => v.Doc.Source);
                case SortType.Tag:
                    return _reverseSort 
                        ? _files.Select(x => x.Value).OrderByDescending(v => v.Doc.Tag) 
                        : _files.Select(x => x.Value).OrderBy(v => v.Doc.Tag);
                case SortType.FileType:
                    return _reverseSort 
                        ? _files.Select(x => x.Value).OrderByDescending(v => v.Doc.Extension) 
                        : _files.Select(x => x.Value).OrderBy(v => v.Doc.Extension);
                default:
                    // Any SortType value not listed above throws instead of leaving the order
                    // unchanged.
                    throw new ArgumentOutOfRangeException(nameof(_sortType), _sortType, null);
            }
        }

        /// <summary>
        /// Keeps the drawer's displayed count equal to the number of live rows.
        /// </summary>
        private void RefreshDataCount() => _drawer.FileCount = _files.Count;

        private void SetHasData(bool hasData)
        {
            // Hides the search field, header row and top area together whenever there are no rows.
            _searchInputField.gameObject.SetActive(hasData);
            _headerRow.gameObject.SetActive(hasData);
            _topContent.gameObject.SetActive(hasData);
        }
    }
}
