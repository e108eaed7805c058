/*
 * Runs the attribute table panel, where each tab is one table keyed by a (DataType, content type)
 * pair and kept in a TableContainer. Map objects come in through OpenDataTablePanel, the bulk
 * AddToTablePanel, a tab's own object dropdown, or SetSettings. Each one becomes a row keyed by
 * the MapObject; its inspector state is set to Remove while it is in a table and back to Add when
 * its row is deleted. A tab button's name is the content type with its first three characters cut
 * off, and "Npd" is put back in front to find the table key again. The button list,
 * activeTabButtonIndex and the container's dictionaries must therefore change together. Export
 * writes one xlsx sheet per table that has rows, and GetSettings/SetSettings save and restore the
 * active tab and the row identifiers as JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Map;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Table;
using Dorvorio.Startup;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MainCanvasUtility = Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.DataTablePanel
{
	public class DataTablePanel : UiPanel
	{
		/// <summary>
		/// Instantiated in InitPanel; most methods touch it, so none of them may run before
		/// InitPanel.
		/// </summary>
		private DataTablePanelContent _content;
		/// <summary>
		/// Position of the active tab in _activeDataTypeTabButtons. It is only meaningful while the
		/// list is non-empty, and must be shifted whenever a tab before it is removed.
		/// </summary>
		private int activeTabButtonIndex;

		private enum RenderType
		{
			MapObjectList,
			Table
		}

		#region variables

		#region private

		/// <summary>
		/// Holds, for each tab key, the table model, the item pool, the selected objects, and the
		/// list of tables that are known.
		/// </summary>
		private readonly TableContainer _tableContainer = new();
		private RenderType _renderType;
		private string[][] _rows;
		private MapObjectList _listRenderer;
		private MapObjectTableView _tableView;
		/// <summary>
		/// Read each time Options is built. It is cleared whenever tables change through
		/// AddToTablePanel, and set again when the table view is first created or when raw
		/// attribute values arrive.
		/// </summary>
		private bool _canExport;

		#endregion

		#region public

		/// <summary>
		/// Tab buttons in display order. A tab's name must be unique, because tabs are looked up by
		/// button name.
		/// </summary>
		public readonly List<Button> _activeDataTypeTabButtons = new();
		/// <summary>
		/// Shared by the bulk add and the object dropdown. The dropdown's Add button reads it at
		/// click time, so option i only matches entry i - 1 while the list still holds what
		/// RefreshRowDropdown put in it.
		/// </summary>
		public readonly List<MapObject> _mapObjectsCache = new();

		/// <summary>
		/// Records the content type last seen for each data type that has no table. It is emptied
		/// once InvalidDataTypeError has logged it.
		/// </summary>
		private readonly Dictionary<DataType, string> _invalidDataType = new();
		private readonly List<MapObject> _rowToRemove = new();
		private readonly List<MapObjectIdentifier> _mapObjectsIdCache = new();
		/// <summary>
		/// Stores each tab's data-source handler, so that DeleteContentType can unsubscribe the
		/// same delegate instance that was subscribed.
		/// </summary>
		private readonly Dictionary<KeyValuePair<DataType, string>, Action> _dataSourceHandlers = new();

		#endregion

		#endregion

		#region protected Properties

		protected override string InitialPanelName => "Attribute table";
		protected override Vector2 PreferredSize => new(450, 260);

		#endregion

		#region Component IUiPanel

		public override Vector2 MinimumSize => new(450, 200);

		public override bool DestroyOnClose => true;

		public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.Table;

		/// <summary>
		/// Rebuilt on every read, so the Export entry's interactability follows the current
		/// _canExport.
		/// </summary>
		public override IMenuRow[] Options
		{
			get
			{
				IMenuRow[] menuRows =
				{
					new LabeledAction("Export", _content.ExportSprite, ExcelExport) { IsInteractable = _canExport }
				};
				return menuRows;
			}
		}

		public override string[] SectionRefParams => new[] { GetSettings() };

		#endregion

		/// <summary>
		/// Every tab is first painted Standard, and the active tab is then highlighted again last
		/// so that it keeps its accent colour. Child 2 of a tab button is its close button.
		/// </summary>
		private void SetTheme(IUiStyle style)
		{
			_content.SetTheme(style);
			foreach (Button button in _activeDataTypeTabButtons)
			{
				button.SetSelectableColors(SelectableStyle.Standard, button.transform.GetChild(2).GetComponent<Image>());
			}

			if (_tableView != null)
			{
				_tableView.SetTheme1(style);
			}

			if (_renderType == RenderType.MapObjectList)
			{
				_listRenderer?.SetTheme(style);
			}

			if (_activeDataTypeTabButtons.Count > 0)
			{
				RefreshActiveDataTypeIndicator(_activeDataTypeTabButtons[activeTabButtonIndex]);
			}
		}

		/// <summary>
		/// Adds a batch of map objects, usually on restore. Objects whose content type maps to the
		/// DataType.Point fallback are not added and are only logged. Each valid object gets a tab,
		/// which is a no-op if the tab exists, an empty row if it has none, and an entry in the
		/// selected set. If nothing valid remains, the panel closes.
		/// </summary>
		public void AddToTablePanel(IEnumerable<MapObject> mapObjects)
		{
			_canExport = false;
			var dataTypeContentKeyVal = new KeyValuePair<DataType, string>();
			// Hides the data type picker, since tabs are about to exist.
			GetContentTypeDropdown(false);
			_mapObjectsCache.Clear();

			foreach (var mapObject in mapObjects)
			{
				// GetTableKeyVal returns (Point, "") when no table matches the content type, so
				// Point marks an object with no attribute table.
				if (GetTableKeyVal(mapObject.ContentType).Key != DataType.Point)
				{
					AddContentTypeButton(mapObject.DataTypeContentKeyVal);
					_mapObjectsCache.Add(mapObject);

					if (!_tableContainer.AttributeTableModel[mapObject.DataTypeContentKeyVal].Rows.ContainsKey(mapObject))
					{
						_tableContainer.SetEmptyRowValue(mapObject.DataTypeContentKeyVal, mapObject);
						RefreshInspectorTableOptions(mapObject, MapObject.AttributeTableState.Remove);
					}

					if (!_tableContainer.SelectedMapObjectsKeVal[mapObject.DataTypeContentKeyVal]
						    .Contains(mapObject))
					{
						_tableContainer.SelectedMapObjectsKeVal[mapObject.DataTypeContentKeyVal].Add(mapObject);
					}

					// Remembers the key of the last valid object. Only that table is refreshed
					// below, and only if it is the active tab.
					dataTypeContentKeyVal = mapObject.DataTypeContentKeyVal;
				}
				else
				{
					_invalidDataType[mapObject.DataType] = mapObject.ContentType;
				}
			}

			if (IsActiveContentTypeButton(dataTypeContentKeyVal))
			{
				RefreshTableView(dataTypeContentKeyVal);
			}

			if (_mapObjectsCache.Count > 0)
			{
				InvalidDataTypeError();
				_tableContainer.AddListRow();
			}
			else
			{
				InvalidDataTypeError();
				Close();
			}
		}

		/// <summary>
		/// Logs one error per recorded data type and then empties the map, so the same types are
		/// not logged again on the next call.
		/// </summary>
		private void InvalidDataTypeError()
		{
			if (_invalidDataType.Count > 0)
			{
				foreach (KeyValuePair<DataType, string> dataType in _invalidDataType)
				{
					Debug.LogError("Not attribute table data found for " + dataType.Value + " DataType");
				}

				_invalidDataType.Clear();
			}
		}

		/// <summary>
		/// Adds a single object. The view is refreshed before AddNewRow, and AddNewRow then
		/// regenerates it again with the new row included. Child 0 of the tab button is turned on
		/// here.
		/// </summary>
		private void AddToTablePanel(MapObject mapObject)
		{
			GetContentTypeDropdown(false);
			AddContentTypeButton(mapObject.DataTypeContentKeyVal);
			GetContentTypeButton(mapObject.DataTypeContentKeyVal).transform.GetChild(0).gameObject.SetActive(true);
			RefreshActiveDataTypeIndicator(GetContentTypeButton(mapObject.DataTypeContentKeyVal));
			_content.deleteRowButton.gameObject.SetActive(false);
			_canExport = false;
			RefreshTableView(mapObject.DataTypeContentKeyVal);
			if (!_tableContainer.AttributeTableModel[mapObject.DataTypeContentKeyVal].Rows.ContainsKey(mapObject))
			{
				AddNewRow(mapObject);
				RefreshInspectorTableOptions(mapObject, MapObject.AttributeTableState.Remove);
			}
		}

		/// <summary>
		/// Opens the panel through MainPanels first when it is closed. Either way, the object is
		/// then added to it.
		/// </summary>
		public void OpenDataTablePanel(MapObject mapObject)
		{
			if (!IsOpen)
			{
				MainPanels.SetOpen<DataTablePanel>(true);
				AddToTablePanel(mapObject);
			}
			else
			{
				AddToTablePanel(mapObject);
			}
		}

		/// <summary>
		/// Builds the panel once. The table container must be initialised first, and content must
		/// be instantiated before anything touches _content. The picker starts out visible, the
		/// loading bar follows the container's NewRowAdded event, and resizing reapplies the theme.
		/// </summary>
		public override UiPanel InitPanel()
		{
			_tableContainer.Init();
			_content = Instantiate(UiManager.Instance.UiContainer.Panels.DataTablePanelContentPrefab);
			InitUiPanel(_content.RectTr());
			Header.SetIcon(ApplicationSettings.Theme.UiStyle.UiIcons.Table);
			GetContentTypeDropdown(true);
			_content.deleteRowButton.gameObject.SetActive(false);
			_canExport = false;

			// Reopens the data type picker so another tab can be added.
			_content.AddDataTypeButton.onClick.AddListener(() => { GetContentTypeDropdown(true); });

			_tableContainer.GotRawAttribute += OnGotRawValue;

			OnClose += OnCloseCleanUp;
			OnSetTheme += SetTheme;
			OnResized += () => { SetTheme(ApplicationSettings.Theme.UiStyle); };

			SetIsLoading(false);
			_tableContainer.NewRowAdded += SetIsLoading;

			SetTheme(ApplicationSettings.Theme.UiStyle);

			return this;
		}

		private void SetIsLoading(bool isLoading)
		{
			_content.loadingBar.gameObject.SetActive(isLoading);
		}

		private void RefreshActiveDataTypeIndicator(Button activeDataTypeButton)
		{
			foreach (Button button in _activeDataTypeTabButtons)
			{
				var isActive = button == activeDataTypeButton;
				button.SetSelectableColors(isActive ? SelectableStyle.Accent : SelectableStyle.Standard);
			}
		}

		/// <summary>
		/// Shows or hides the data type picker. If the container knows no tables, it shows an error
		/// instead and ignores isActive.
		/// </summary>
		private void GetContentTypeDropdown(bool isActive)
		{
			if (_tableContainer.TableAttr.Count != 0)
			{
				_content.AvailableDataTypesDropdown.gameObject.SetActive(isActive);
				if (isActive)
				{
					// Options are the table content types with their first three characters cut
					// off, sorted, after a "--DataType--" placeholder at index 0. Union also drops
					// any repeated names.
					var names = _tableContainer.TableAttr.Select(x => x.TableContentType.Remove(0, 3))
						.ToArray();
					names.Sort();

					var nameArray = new[] { "--DataType--" }.Union(names);
					_content.AvailableDataTypesDropdown.SetOptions(nameArray);
					_content.AvailableDataTypesDropdown.OnValueChanged += AddNewContentTypeTab;

					// Clicking outside only closes the picker when a tab already exists, so with
					// no tabs open the picker stays up.
					if (_activeDataTypeTabButtons.Count > 0)
					{
						InputHandler.Instance.SetClickOutside(() => { GetContentTypeDropdown(false); },
							_content.AvailableDataTypesDropdown.RectTr(),
							_content.AvailableDataTypesDropdown.DropdownContent);
					}
				}
			}
			else
			{
				_content.AvailableDataTypesDropdown.gameObject.SetActive(false);
				_content.dataSourceErrorText.gameObject.SetActive(true);

				_content.dataSourceErrorText.text =
					"Error loading attribute table data. Try reloading the app or contacting support.";
			}
		}

		/// <summary>
		/// Index 0 is the placeholder and does nothing. Any other choice opens the matching tab,
		/// hides the picker and unhooks this handler.
		/// </summary>
		private void AddNewContentTypeTab(int index)
		{
			if (index != 0)
			{
				var dataTypeContentKeyVal = GetTableKeyVal("Npd" + _content.AvailableDataTypesDropdown.ValueText);
				AddContentTypeButton(dataTypeContentKeyVal);
				_content.AvailableDataTypesDropdown.gameObject.SetActive(false);
				_content.AvailableDataTypesDropdown.OnValueChanged -= AddNewContentTypeTab;
				LayoutRebuilder.ForceRebuildLayoutImmediate(_content.DataTypeButtonContainer.transform.parent
					.RectTr());
			}
		}

		/// <summary>
		/// Creates a tab only when its key is not yet in AttributeTableModel, so the model's keys
		/// show which tabs exist. The new tab becomes the active one. Child 1 of the button holds
		/// the label, child 2 the close button and child 3 the icon; Point tabs use the
		/// FeatureCollection sprite.
		/// </summary>
		private void AddContentTypeButton(KeyValuePair<DataType, string> dataTypeToContentType)
		{
			if (!_tableContainer.AttributeTableModel.ContainsKey(dataTypeToContentType))
			{
				var button = Instantiate(_content.DataTypeButton, _content.DataTypeButtonContainer.transform);
				button.name = dataTypeToContentType.Value.Remove(0, 3) ?? "";
				button.transform.GetChild(1).GetComponent<TMP_Text>().text =
					dataTypeToContentType.Value.Remove(0, 3) ?? "";
				button.transform.GetChild(3).GetComponent<Image>().sprite =
					dataTypeToContentType.Key == DataType.Point
						? GeoType.FeatureCollection.Sprite()
						: dataTypeToContentType.Key.Sprite();
				_tableContainer.AddNewDataType(dataTypeToContentType);
				button.gameObject.SetActive(true);

				_activeDataTypeTabButtons.Add(button);

				_content.TabsBorder.gameObject.SetActive(true);
				_content.deleteRowButton.gameObject.SetActive(false);

				RefreshActiveDataTypeIndicator(button);
				activeTabButtonIndex = TabButtonIndex(button);

				// On close, the table data is removed first. The panel then switches to the next
				// tab, or to the previous one when the closed tab was last. Example: with tabs [A,
				// B, C], closing B makes C active at index 2; after B is removed, the index drops
				// to 1, which is C's new position.
				button.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() =>
				{
					var keyVal = GetTableKeyVal("Npd" + button.name);
					DeleteContentType(keyVal);

					var buttonNumb = _activeDataTypeTabButtons.FindInstanceID(button);

					if (_activeDataTypeTabButtons.Count > buttonNumb + 1)
					{
						RefreshDataTablePanel(_activeDataTypeTabButtons.ElementAt(buttonNumb + 1));
					}
					else
					{
						if (buttonNumb != 0)
						{
							RefreshDataTablePanel(_activeDataTypeTabButtons.ElementAt(buttonNumb - 1));
						}
					}

					_activeDataTypeTabButtons.Remove(button);
					if (activeTabButtonIndex > buttonNumb)
					{
						activeTabButtonIndex--;
					}

					Destroy(button.gameObject);

					// Closing the last remaining tab hides the row controls and reopens the picker.
					if (_activeDataTypeTabButtons.Count == 0)
					{
						_content.deleteRowButton.gameObject.SetActive(false);
						if (_tableView)
						{
							_tableView.gameObject.SetActive(false);
						}

						_content.AvailableMapObjectsDropdown.gameObject.SetActive(false);
						_content.AddMapObjectButton.gameObject.SetActive(false);
						GetContentTypeDropdown(true);
					}
				});

				// Shows the table if the content manager has map objects of this data type, and
				// otherwise shows the no-data state, which also clears the table's rows.
				DataTypeContent dataTypeContent;
				Singleton<ContentManager>.Instance.TryGetDataTypeContent(dataTypeToContentType.Key,
					out dataTypeContent);

				if (dataTypeContent != null && dataTypeContent.MapObjectCount != 0)
				{
					LoadUi(dataTypeToContentType);
				}
				else
				{
					DisableUi(dataTypeToContentType);
				}

				// Re-checks the tab whenever the loaded data sources change. The handler is kept
				// so that it can be unsubscribed later.
				Action onDataSourcesUpdated = () => { OnDatatypeChange(dataTypeToContentType); };
				_dataSourceHandlers[dataTypeToContentType] = onDataSourcesUpdated;
				Singleton<ContentManager>.Instance.OnLoadedDataSourcesUpdated += onDataSourcesUpdated;

				button.onClick.AddListener(() => { RefreshDataTablePanel(button); });
			}

			LayoutRebuilder.ForceRebuildLayoutImmediate(_content.DataTypeButtonContainer.transform.parent
				.RectTr());
		}

		/// <summary>
		/// Does nothing unless keyVal is the active tab, so an update to a hidden tab leaves its UI
		/// as it was.
		/// </summary>
		private void OnDatatypeChange(KeyValuePair<DataType, string> keyVal)
		{
			DataTypeContent dataTypeContent;
			Singleton<ContentManager>.Instance.TryGetDataTypeContent(keyVal.Key, out dataTypeContent);

			if (IsActiveContentTypeButton(keyVal))
			{
				if (dataTypeContent != null && dataTypeContent.MapObjectCount != 0)
				{
					LoadUi(keyVal);
				}
				else
				{
					DisableUi(keyVal);
				}
			}
		}

		/// <summary>
		/// Switches to the tab behind the button unless it is already active. The delete button and
		/// the table view are hidden before the new table loads.
		/// </summary>
		private void RefreshDataTablePanel(Button button)
		{
			var tabKeyVal = GetTableKeyVal("Npd" + button.name);

			if (!IsActiveContentTypeButton(tabKeyVal))
			{
				RefreshActiveDataTypeIndicator(button);
				activeTabButtonIndex = TabButtonIndex(button);
				_content.deleteRowButton.gameObject.SetActive(false);
				if (_tableView)
				{
					_tableView.gameObject.SetActive(false);
				}

				DataTypeContent dataTypeContent;
				Singleton<ContentManager>.Instance.TryGetDataTypeContent(tabKeyVal.Key, out dataTypeContent);

				if (dataTypeContent != null && dataTypeContent.MapObjectCount != 0)
				{
					LoadUi(tabKeyVal);
				}
				else
				{
					DisableUi(tabKeyVal);
				}
			}

			LayoutRebuilder.ForceRebuildLayoutImmediate(_content.DataTypeButtonContainer.transform.parent
				.RectTr());
		}

		private int TabButtonIndex(Button button)
		{
			return _activeDataTypeTabButtons.FindInstanceID(button);
		}

		/// <summary>
		/// Puts the tab into the no-data state. It hides the add controls, the counter and the
		/// table view, and deletes every row, which resets each object's inspector state to Add.
		/// </summary>
		private void DisableUi(KeyValuePair<DataType, string> tableKeyValue)
		{
			_content.AvailableMapObjectsDropdown.gameObject.SetActive(false);
			_content.AddMapObjectButton.gameObject.SetActive(false);
			_content.datatypeErrorText.gameObject.SetActive(false);

			RefreshCounter(false, tableKeyValue);

			_content.dataSourceErrorText.gameObject.SetActive(true);
			_content.dataSourceErrorText.text = "No " + tableKeyValue.Key.Name() + " data is loaded";

			if (_tableView)
			{
				_tableView.gameObject.SetActive(false);
			}

			if (_tableContainer.AttributeTableModel[tableKeyValue].Rows.Any())
			{
				DeleteRow(tableKeyValue, _tableContainer.AttributeTableModel[tableKeyValue].Rows.Keys.ToList());
			}
		}

		private void LoadUi(KeyValuePair<DataType, string> tableKeyValue)
		{
			_content.datatypeErrorText.gameObject.SetActive(false);
			RefreshTableView(tableKeyValue);
		}

		/// <summary>
		/// True only when at least one tab exists and the active tab's name equals the key's
		/// content type without its first three characters.
		/// </summary>
		private bool IsActiveContentTypeButton(KeyValuePair<DataType, string> tabKeyVal)
		{
			return _activeDataTypeTabButtons.Count > 0 &&
			       _activeDataTypeTabButtons[activeTabButtonIndex].name == tabKeyVal.Value.Remove(0, 3);
		}

		/// <summary>
		/// Returns the key of the active tab, or a default pair when no button has the active name.
		/// </summary>
		private KeyValuePair<DataType, string> ActiveTabKeyValuePair()
		{
			var tabKeyVal = new KeyValuePair<DataType, string>();
			foreach (Button item in _activeDataTypeTabButtons)
			{
				if (item.name.Equals(_activeDataTypeTabButtons[activeTabButtonIndex].name))
				{
					tabKeyVal = GetTableKeyVal("Npd" + item.name);
				}
			}

			return tabKeyVal;
		}

		/// <summary>
		/// Returns null when no tab has the key's trimmed content type as its name.
		/// </summary>
		private Button GetContentTypeButton(KeyValuePair<DataType, string> tabKeyVal)
		{
			foreach (Button button in _activeDataTypeTabButtons)
			{
				if (button.name == tabKeyVal.Value.Remove(0, 3))
				{
					return button;
				}
			}

			return null;
		}

		/// <summary>
		/// The row dropdown filters map objects by ContentType. For the "NpdProspect" table it is
		/// given "Prospect", the form that GetTableKeyVal maps back to "NpdProspect".
		/// </summary>
		private void RefreshTableView(KeyValuePair<DataType, string> tabKeys)
		{
			GetRowDropdown(tabKeys.Value == "NpdProspect"
				? new KeyValuePair<DataType, string>(tabKeys.Key, "Prospect")
				: tabKeys);
			RefreshCounter(true, tabKeys);

			GenerateTableView(_tableContainer.AttributeTableModel[tabKeys]);
		}

		/// <summary>
		/// Shows rows minus the entries left in TableItemPool, over the total number of rows.
		/// Example: 5 rows with 2 pool entries shows "3/5".
		/// </summary>
		private void RefreshCounter(bool active, KeyValuePair<DataType, string> tabKeys)
		{
			_content.responseCounter.gameObject.SetActive(active);
			if (active)
			{
				var retrievedResponse = _tableContainer.AttributeTableModel[tabKeys].Rows.Count -
				                        _tableContainer.TableItemPool[tabKeys].Count;
				_content.responseCounter.text =
					$"{retrievedResponse}/{_tableContainer.AttributeTableModel[tabKeys].Rows.Count}";
			}
		}

		/// <summary>
		/// Does nothing when the content manager has no content for this data type. If it has
		/// content but zero map objects, the tab gets the no-data state.
		/// </summary>
		private void GetRowDropdown(KeyValuePair<DataType, string> tabKey)
		{
			DataTypeContent dataTypeContent;
			if (Singleton<ContentManager>.Instance.TryGetDataTypeContent(tabKey.Key, out dataTypeContent))
			{
				if (dataTypeContent.MapObjectCount != 0)
				{
					RefreshRowDropdown(dataTypeContent, tabKey, true);
				}
				else
				{
					DisableUi(tabKey);
				}
			}
		}

		/// <summary>
		/// Fills the cache with the objects of this content type, sorted, and lists their names
		/// after an "-- Add … --" placeholder.
		/// </summary>
		private void RefreshRowDropdown(DataTypeContent content, KeyValuePair<DataType, string> tabKey,
			bool isActive)
		{
			_mapObjectsCache.Clear();

			_mapObjectsCache.AddRange(content.AllMapObjects.Where(x => x.ContentType == tabKey.Value));
			_mapObjectsCache.Sort();

			// Old listeners are removed so that each click adds a row only once.
			_content.AddMapObjectButton.onClick.RemoveAllListeners();

			_content.AvailableMapObjectsDropdown.gameObject.SetActive(isActive);
			_content.AddMapObjectButton.gameObject.SetActive(isActive);
			_content.AvailableMapObjectsDropdown.gameObject.SetActive(isActive);

			_content.AvailableMapObjectsDropdown.ResetOptions();
			var nameArray = new[] { "-- Add " + tabKey.Key.Name(false, true) + " --" }
				.Concat(_mapObjectsCache.Select(x => x.Name.Value).ToArray()).ToArray();
			_content.AvailableMapObjectsDropdown.SetOptions(nameArray);

			_content.AddMapObjectButton.onClick.AddListener(() =>
			{
				// Skips the placeholder at index 0, and skips objects that already have a row in
				// their own table.
				if (_content.AvailableMapObjectsDropdown.ValueIndex != 0 &&
				    !_tableContainer
					    .AttributeTableModel[_mapObjectsCache[_content.AvailableMapObjectsDropdown.ValueIndex - 1]
						    .DataTypeContentKeyVal].Rows.ContainsKey(
						    _mapObjectsCache[_content.AvailableMapObjectsDropdown.ValueIndex -
						                     1]))
				{
					AddNewRow(_mapObjectsCache[_content.AvailableMapObjectsDropdown.ValueIndex - 1]);
					RefreshInspectorTableOptions(_mapObjectsCache[_content.AvailableMapObjectsDropdown.ValueIndex - 1],
						MapObject.AttributeTableState.Remove);
				}
			});
		}

		private void AddNewRow(MapObject mapObject)
		{
			_tableContainer.AddNewRow(mapObject);
			RefreshCounter(true, mapObject.DataTypeContentKeyVal);
			GenerateTableView(_tableContainer.AttributeTableModel[mapObject.DataTypeContentKeyVal]);
		}

		/// <summary>
		/// The table view is created lazily on first use and reused after that. Its row-selection
		/// and delete-button wiring is done only at creation, so it is not attached twice.
		/// </summary>
		private void GenerateTableView(TableData tableData)
		{
			if (!_tableView)
			{
				_canExport = true;
				_tableView = Instantiate(_content.TableView, _content.AttributeTableContainer);
				_tableView.gameObject.SetActive(true);
				_tableView.Init(tableData);

				_tableView.OnRowDelete += RowToDeleteFromTableView;

				_content.deleteRowButton.onClick.AddListener(() =>
				{
					_tableView.OnDeleteRowClicked();

					// Runs the container delete once for each tab whose name matches the active
					// tab's name, using the rows last chosen in the view.
					foreach (var item in _activeDataTypeTabButtons)
					{
						if (item.name.Equals(_activeDataTypeTabButtons[activeTabButtonIndex].name))
						{
							DeleteRowInTableContainer(_rowToRemove);
						}
					}
				});
			}
			else
			{
				_tableView.gameObject.SetActive(true);

				_tableView.Init(tableData);
			}
		}

		/// <summary>
		/// Copies the view's selection into a list the panel owns, and shows the delete button.
		/// </summary>
		private void RowToDeleteFromTableView(List<MapObject> rowToRemove)
		{
			_rowToRemove.Clear();
			_content.deleteRowButton.gameObject.SetActive(true);
			_rowToRemove.AddRange(rowToRemove);
		}

		/// <summary>
		/// For each object, removes its row, removes its pool entry by ContentId, and returns its
		/// inspector option to Add. The counter is then updated once.
		/// </summary>
		private void DeleteRow(KeyValuePair<DataType, string> attributeModelKeyVal, List<MapObject> rowToRemove)
		{
			foreach (MapObject item in rowToRemove)
			{
				_tableContainer.AttributeTableModel[attributeModelKeyVal].Rows.Remove(item);
				_tableContainer.TableItemPool[attributeModelKeyVal].Remove(item.ContentId);
				RefreshInspectorTableOptions(item, MapObject.AttributeTableState.Add);
			}

			RefreshCounter(true, attributeModelKeyVal);
		}

		/// <summary>
		/// Every item must belong to the same table as the first one. An empty list would fail at
		/// rowToRemove[0].
		/// </summary>
		public void DeleteRowInTableContainer(List<MapObject> rowToRemove)
		{
			DeleteRow(rowToRemove[0].DataTypeContentKeyVal, rowToRemove);
			_tableView.Init(_tableContainer.AttributeTableModel[rowToRemove[0].DataTypeContentKeyVal]);
			_content.deleteRowButton.gameObject.SetActive(false);
		}

		/// <summary>
		/// Clears a tab's rows, and resets their inspector states, before dropping its data-source
		/// handler and its entries in all three container dictionaries.
		/// </summary>
		private void DeleteContentType(KeyValuePair<DataType, string> keyVal)
		{
			if (_tableContainer.AttributeTableModel[keyVal].Rows.Any())
			{
				DeleteRow(keyVal, _tableContainer.AttributeTableModel[keyVal].Rows.Keys.ToList());
			}

			if (_dataSourceHandlers.TryGetValue(keyVal, out var onDataSourcesUpdated))
			{
				Singleton<ContentManager>.Instance.OnLoadedDataSourcesUpdated -= onDataSourcesUpdated;
				_dataSourceHandlers.Remove(keyVal);
			}

			_tableContainer.AttributeTableModel.Remove(keyVal);
			_tableContainer.TableItemPool.Remove(keyVal);
			_tableContainer.SelectedMapObjectsKeVal.Remove(keyVal);
			LayoutRebuilder.ForceRebuildLayoutImmediate(_content.DataTypeButtonContainer.transform.parent
				.RectTr());
		}

		/// <summary>
		/// The state is set before RefreshOptions so that the object's options are rebuilt from the
		/// new state.
		/// </summary>
		private void RefreshInspectorTableOptions(MapObject mapObject, MapObject.AttributeTableState attributeState)
		{
			mapObject.AttTableState = attributeState;
			mapObject.RefreshOptions();
		}

		/// <summary>
		/// "Prospect" is rewritten to "NpdProspect" first. The first pair with a matching value is
		/// returned, and (DataType.Point, "") is returned when none matches.
		/// </summary>
		private KeyValuePair<DataType, string> GetTableKeyVal(string contentType)
		{
			if (contentType == "Prospect")
			{
				contentType = "NpdProspect";
			}

			var tableKeyVal = _tableContainer.TableKeyValuePair.Where(x => x.Value == contentType).ToList();
			return tableKeyVal.Count > 0
				? tableKeyVal.ElementAt(0)
				: new KeyValuePair<DataType, string>(DataType.Point, "");
		}

		/// <summary>
		/// Raised by the container when attribute values arrive. The Point fallback key only clears
		/// the loading bar; other keys enable export and redraw the table if it is the active tab.
		/// </summary>
		private void OnGotRawValue(KeyValuePair<DataType, string> activeTabKeyVal)
		{
			SetIsLoading(false);

			if (activeTabKeyVal.Key != DataType.Point)
			{
				_canExport = true;
				if (IsActiveContentTypeButton(activeTabKeyVal))
				{
					GenerateTableView(_tableContainer.AttributeTableModel[activeTabKeyVal]);
					RefreshCounter(true, activeTabKeyVal);
				}
			}
		}

		/// <summary>
		/// Writes one sheet per table that has rows, named after the trimmed content type. Row 0
		/// holds the column headers and each following row holds one row's values in order. The
		/// model is serialised to JSON first, and that snapshot is passed to
		/// DeserializeTableAttribute after the export call.
		/// </summary>
		private void ExcelExport()
		{
			var ser = JsonConvert.SerializeObject(_tableContainer.AttributeTableModel);

			PlatformSpecificCodeSwitcher.ExportExcelFile("dorvorio_table_export.xlsx", (cancelled, path) =>
			{
				if (!cancelled)
				{
					IWorkbook workbook = new XSSFWorkbook();

					foreach (var item in _tableContainer.AttributeTableModel)
					{
						if (item.Value.Rows.Count != 0)
						{
							var sheet = workbook.CreateSheet(item.Key.Value.Remove(0, 3) + "_Sheet");

							int columnIndex = 0;
							var headerRow = sheet.CreateRow(0);
							foreach (var column in item.Value.Columns)
							{
								headerRow.CreateCell(columnIndex).SetCellValue(column);
								columnIndex++;
							}

							var rowIndex = 1;
							foreach (var row in item.Value.Rows.Values)
							{
								var dataRow = sheet.CreateRow(rowIndex);
								var cellIndex = 0;

								foreach (var column in row)
								{
									dataRow.CreateCell(cellIndex).SetCellValue(column);
									cellIndex++;
								}

								rowIndex++;
							}
						}
					}

					// A null path means no file is written and no notification is shown.
					if (path != null)
					{
						using (FileStream fileData = new FileStream(path, FileMode.Create, FileAccess.Write))
						{
							workbook.Write(fileData);
						}

						var directoryPath = Path.GetDirectoryName(path);

						// The notification's action opens the folder that contains the exported
						// file.
						UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage(
							"Attribute table data exported successfully", MainCanvasUtility.ActionType.OpenFolder,
							() =>
							{
								if (directoryPath != null)
								{
									System.Diagnostics.Process.Start(
										new System.Diagnostics.ProcessStartInfo
										{
											FileName = directoryPath,
											UseShellExecute = true,
											Verb = "open"
										});
								}
							});
					}
				}
			});

			_tableContainer.DeserializeTableAttribute(ser);
		}

		/// <summary>
		/// DestroyOnClose is true, so closing removes every tab and its subscriptions, and also
		/// detaches the raw-value handler.
		/// </summary>
		private void OnCloseCleanUp()
		{
			OnClear();
			SelectionManager.Instance.TableViewActive = false;
			_tableContainer.GotRawAttribute -= OnGotRawValue;
		}

		/// <summary>
		/// Clears each tab's data through DeleteContentType, destroys every child of the tab
		/// container, and then empties the button list.
		/// </summary>
		private void OnClear()
		{
			foreach (var button in _activeDataTypeTabButtons)
			{
				var keyVal = GetTableKeyVal("Npd" + button.name);
				DeleteContentType(keyVal);
			}

			foreach (Transform item in _content.DataTypeButtonContainer)
			{
				Destroy(item.gameObject);
			}

			_activeDataTypeTabButtons.Clear();
		}

		#region Project Settings

		/// <summary>
		/// Saves the active tab key and the identifier of every row in every table as JSON, for
		/// SectionRefParams.
		/// </summary>
		private string GetSettings()
		{
			MapObjectIdentifier[] GetTableMapObjectIdentifiers()
			{
				_mapObjectsIdCache.Clear();

				foreach (var item in _tableContainer.AttributeTableModel)
				{
					foreach (var itemRow in item.Value.Rows)
					{
						_mapObjectsIdCache.Add(itemRow.Key);
					}
				}

				return _mapObjectsIdCache.ToArray();
			}

			return JsonConvert.SerializeObject(new AttributeTableSettingJson(new AttributeTableModel(
				ActiveTabKeyValuePair(),
				GetTableMapObjectIdentifiers())));
		}

		/// <summary>
		/// Clears the panel, then re-adds the objects whose identifiers still resolve and reselects
		/// the saved tab if it exists. It returns null when the model is null or nothing resolves;
		/// in the second case the panel has already been cleared.
		/// </summary>
		public DataTablePanel SetSettings(string model)
		{
			if (model != null)
			{
				OnClear();

				var attributeTableJson = JsonConvert.DeserializeObject<AttributeTableSettingJson>(model);
				var attributeTableModel = attributeTableJson?.ToNiceObject();
				List<MapObject> tableMapObjects = new List<MapObject>();
				if (attributeTableModel != null)
				{
					foreach (var tableMapObjectIdentifier in attributeTableModel.TableMapObjects)
					{
						if (tableMapObjectIdentifier.HasReference)
						{
							tableMapObjects.Add(tableMapObjectIdentifier.Reference);
						}
					}

					if (tableMapObjects.Any())
					{
						AddToTablePanel(tableMapObjects);
						var activeButton = GetContentTypeButton(attributeTableModel.ActiveTabKeyVal);
						if (activeButton != null)
						{
							RefreshDataTablePanel(activeButton);
						}
						return this;
					}
				}
			}

			return null;
		}

		#endregion
	}
}
