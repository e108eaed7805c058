/*
 * Popup listing one toggle per loaded, non-empty data type reported by ContentManager, and
 * reporting which ones the user includes. RefreshDataTypes runs on init and again whenever
 * ContentManager signals loaded types or their map objects changed. It syncs the toggle dictionary
 * with that set, updates HasDataTypes, rebuilds the layout and restyles the rows. Every toggle
 * change, and the Select All and Select None buttons, passes the current selection to
 * OnIncludedChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.ToolsWidget
{
	public class IncludeDataTypesPopup : PopupPanel
	{
		[Space]
		[SerializeField] private TMP_Text _header;
		[SerializeField] private TMP_Text _emptyIndicator;

		[Space]
		[SerializeField] private Toggle _itemPrefab;
		[SerializeField] private Button _selectAllButton;
		[SerializeField] private Button _selectNoneButton;

		public IEnumerable<DataType> SelectedDataTypes
		{
			// Lazily evaluated: the toggle states are read when the caller enumerates, not when
			// the property is read.
			get { return _toggles.Where(p => p.Value.isOn).Select(p => p.Key); }
		}

		/// <summary>
		/// One toggle per data type; the keys are the types currently shown, and each toggle's
		/// GameObject is owned and destroyed here.
		/// </summary>
		private readonly Dictionary<DataType, Toggle> _toggles = new Dictionary<DataType, Toggle>();

		public readonly BoolWatchable HasDataTypes = new BoolWatchable();

		public Action<IEnumerable<DataType>> OnIncludedChanged;

		public override void Init()
		{
			Singleton<ContentManager>.Instance.OnLoadedDataTypesUpdated += RefreshDataTypes;
			Singleton<ContentManager>.Instance.OnAnyDataTypeContentHasMapObjectsChanged += RefreshDataTypes;
			RefreshDataTypes();

			HasDataTypes.OnChanged += hasDataTypes =>
			{
				_emptyIndicator.gameObject.SetActive(!hasDataTypes);
			};

			_selectAllButton.onClick.AddListener(SelectAll);
			_selectNoneButton.onClick.AddListener(SelectNone);
			
			SetTheme2(ApplicationSettings.Theme.UiStyle);
		}

		protected override void SetTheme2(IUiStyle style)
		{
			_header.StyleText(TextType.Header3);
			_header.color = style.UiBlue;
			_emptyIndicator.StyleText(TextType.Regular);
			_emptyIndicator.SetAlpha(0.5f);
			
			_selectAllButton.StyleButton(style);
			_selectNoneButton.StyleButton(style);
			
			foreach (Toggle toggle in _toggles.Values)
			{
				// Relies on the item prefab keeping its label TMP_Text on the second child.
				toggle.transform.GetChild(1).GetComponent<TMP_Text>().StyleText(TextType.Regular);
			}
		}

		private void RefreshDataTypes()
		{
			// The first callback builds and registers a toggle for a data type. The second removes
			// a type's toggle from the dictionary and destroys it.
			Singleton<ContentManager>.Instance.LoadedNonEmptyDataTypes.SyncCollection(
				_toggles.Keys,
				dataType =>
				{
					Toggle toggle = Instantiate(_itemPrefab, RectTr);
					toggle.transform.GetChild(1).GetComponent<TMP_Text>().text = dataType.Name();
					// The new value is ignored; listeners always receive the whole selection.
					toggle.onValueChanged.AddListener(_ => OnValueChanged());

					_toggles.Add(dataType, toggle);
				},
				dataType =>
				{
					Toggle toggle = _toggles[dataType];
					_toggles.Remove(dataType);
					Destroy(toggle.gameObject);
				});

			// Set after syncing so the empty indicator reflects the final count.
			HasDataTypes.Value = _toggles.Count > 0;
			// Forces the layout to resize now for the added or removed rows instead of at the next
			// layout pass.
			LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
			
			SetTheme2(ApplicationSettings.Theme.UiStyle);
		}

		private void SelectAll()
		{
			foreach (Toggle toggle in _toggles.Values)
			{
				// Setting isOn fires a toggle's onValueChanged when its value changes, so
				// listeners may hear once per changed toggle before the final call below.
				toggle.isOn = true;
			}
			OnValueChanged();
		}

		private void SelectNone()
		{
			foreach (Toggle toggle in _toggles.Values)
			{
				toggle.isOn = false;
			}
			OnValueChanged();
		}

		private void OnValueChanged()
		{
			OnIncludedChanged?.Invoke(SelectedDataTypes);
		}
	}
}
