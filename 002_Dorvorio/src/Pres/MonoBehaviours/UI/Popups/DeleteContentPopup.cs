/*
 * Runs a confirmation popup for deleting either a whole data source or a single sublayer. Init
 * runs once and builds the row pool, with new rows created under the preview. It also wires Delete
 * to show a confirm overlay, and the confirm button to run the stored OnDelete and force the popup
 * hidden. InitDataSource and InitLayer set the header, fill the preview, and store a delete action
 * that calls the DataManager singleton. Move requests from the preview are sent to
 * MoveAllItemsBetweenSubLayers.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DataType = Dorvorio.Shared.Models.Internal.DataManagement.DataType;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
	public class DeleteContentPopup : PopupPanel
	{
		[SerializeField] private TMP_Text _header;
		[SerializeField] private DeleteContentItemUi _deleteContentPreview;
		
		[SerializeField] private Button _cancelButton;
		[SerializeField] private Button _deleteButton;

		[Space]
		[SerializeField] private FadeableElement _confirmOverlayFader;
		[SerializeField] private TMP_Text _confirmDeleteText;
		[SerializeField] private Button _confirmDeleteButton;

		[Header("Prefabs")] 
		[SerializeField] private DeleteContentItemUi _contentItemPrefab;

		private Pool<DeleteContentItemUi> _itemPool;
		private DataType _dataType;
		private IEditableDataSource _dataSource;
		private IEditableSublayer _subLayer;
		private readonly List<IEditableSublayer> _availableMoveLayers = new List<IEditableSublayer>();

		private IEditableSublayer _selectedMoveLayer;

		private Action OnDelete;

		private bool _baseInited;

		public override void Init()
		{
			// The guard makes repeat calls do nothing, so button listeners and the visibility
			// handler are not added more than once.
			if (_baseInited)
			{
				return;
			}

			_baseInited = true;

			PreferredAlignment = Alignment.Right;

			// The pool creates rows by instantiating the prefab under the preview, does nothing
			// extra when a row is taken out, and deactivates a row when it is returned.
			_itemPool = new Pool<DeleteContentItemUi>(
				() => Instantiate(_contentItemPrefab, _deleteContentPreview.transform),
				_ => {},
				i => i.gameObject.SetActive(false));

			_deleteContentPreview.InitBase(_itemPool);
			// Popup requests from the preview row are passed to SetChildPopup.
			_deleteContentPreview.OnOpenPopup += SetChildPopup;

			_cancelButton.onClick.AddListener(Hide);
			_deleteButton.onClick.AddListener(() => _confirmOverlayFader.Show());

			_confirmDeleteButton.onClick.AddListener(ConfirmDelete);
			
			_confirmOverlayFader.HideImmediate();
			// Any change of WIsVisible hides the confirm overlay at once, so showing the popup
			// again starts at the first step rather than at the confirmation.
			WIsVisible.OnValueChanged += _confirmOverlayFader.HideImmediate;
		}

		public void InitDataSource(IEditableDataSource dataSource)
		{
			Clear();
			_dataSource = dataSource;
			_subLayer = null;
			
			_header.text = "Delete data source:";

			// Set before InitDataSource, because the sub-layer rows copy OnMoveAllObjects from the
			// preview during its init.
			_deleteContentPreview.OnMoveAllObjects = MoveObjects;
			_deleteContentPreview.InitDataSource(dataSource);

			// The lambda captures the dataSource parameter, so deletion targets the source given
			// to this init even if fields change later.
			OnDelete = () => Singleton<DataManager>.Instance.DeleteDataSourceAndAllContent(dataSource);
		}

		public void InitLayer(IEditableDataSource dataSource, IEditableSublayer layer)
		{
			Clear();
			_dataSource = null;
			_subLayer = layer;
			
			_header.text = "Delete layer:";

			_deleteContentPreview.InitLayer(layer);
			// Assigning after InitLayer is enough here, because the preview reads its own
			// OnMoveAllObjects when the move happens instead of copying it during init.
			_deleteContentPreview.OnMoveAllObjects = MoveObjects;

			// The completion callback only logs the data source's name.
			OnDelete = () => Singleton<DataManager>.Instance.DeleteSubLayerAndObjects(dataSource, layer,
				() => Debug.Log($"Deleted {dataSource.Name}"));
		}

		protected override void SetTheme2(IUiStyle style)
		{
			_header.StyleTextKeepSize();
			
			_deleteContentPreview.SetTheme(style);

			_confirmDeleteText.StyleTextKeepSize();

			_cancelButton.StyleSelectable(style, DropdownStyle.Secondary);
			// Both delete buttons are tinted red. The overlay colour assumes an Image component on
			// the fader's GameObject.
			_deleteButton.SetTintedSelectableColor(style.UiRed);
			_confirmDeleteButton.SetTintedSelectableColor(style.UiRed);

			_confirmOverlayFader.GetComponent<Image>().color = style.UiDark;
		}

		private void RefreshDeleteSummaryText()
		{
			// In layer mode _dataSource is null, so the confirm text is left unchanged.
			if (_dataSource != null)
			{
				_confirmDeleteText.text = $"Delete data source '{_dataSource}'";
			}
		}

		private void ConfirmDelete()
		{
			// After Clear, OnDelete is null, so confirming deletes nothing but still hides the
			// popup.
			OnDelete?.Invoke();
			SetVisibleForced(false);
		}

		private void MoveObjects(IEditableSublayer fromLayer, IEditableSublayer toLayer)
		{
			Singleton<DataManager>.Instance.MoveAllItemsBetweenSubLayers(fromLayer, toLayer);
		}
		
		private void Clear()
		{
			OnDelete = null;
			_availableMoveLayers.Clear();
			_selectedMoveLayer = null;
		}

		[UsedImplicitly]
		private void OnDisable()
		{
			// Clearing on disable drops the stored delete action, so reopening without a new init
			// cannot repeat an old deletion.
			Clear();
		}
	}
}
