/*
 * Shows one row of a delete preview: either a data source, with a nested child row per sublayer,
 * or a single sublayer with its object count and a button for moving its objects elsewhere.
 * InitBase must run first, because it stores the shared pool that child rows come from. Child rows
 * are kept in _activeUi keyed by sublayer, are returned to the pool by Clear, and are re-themed
 * along with their parent. In layer mode, the trigger opens the change-layer popup for all of the
 * layer's objects and reports the chosen target through OnMoveAllObjects.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
	public class DeleteContentItemUi : MonoBehaviour
	{
		/// <summary>
		/// The RectTransform is fetched once on first access and cached in _rectTr after that.
		/// </summary>
		public RectTransform RectTr => _rectTr ?? (_rectTr = this.GetComponent<RectTransform>());
		
		[SerializeField] private Image _dataTypeIcon;
		[SerializeField] private TMP_Text _contentNameText;
		[SerializeField] private TMP_Text _contentCountText;
		[SerializeField] private Button _openMoveObjectsPopupButton;
		[SerializeField] private EventTrigger _openMoveObjectsPopupTrigger;
		[SerializeField] private RectTransform _subLayersLayout;

		public Action<PopupPanel> OnOpenPopup;
		public Action<IEditableSublayer, IEditableSublayer> OnMoveAllObjects;

		/// <summary>
		/// Each sublayer can map to only one row, because Dictionary.Add throws if the same
		/// sublayer appears twice in SubLayers.
		/// </summary>
		private readonly Dictionary<IEditableSublayer, DeleteContentItemUi> _activeUi = new Dictionary<IEditableSublayer, DeleteContentItemUi>();
		
		private Pool<DeleteContentItemUi> _itemPool;
		private IEditableDataSource _dataSource;
		private IEditableSublayer _layer;
		private RectTransform _rectTr;

		public void InitBase(Pool<DeleteContentItemUi> itemPool)
		{
			_itemPool = itemPool;
			// The trigger is registered once per row, but SetMoveLayerPopup returns at once unless
			// the row is in layer mode.
			UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<ChangeObjectLayerPopup>().AddTrigger(_openMoveObjectsPopupTrigger, SetMoveLayerPopup);
		}

		public void InitDataSource(IEditableDataSource dataSource)
		{
			// Clear returns the previous child rows to the pool, so repeated inits reuse rows
			// instead of stacking new ones under the layout.
			Clear();
			_dataSource = dataSource;
			_layer = null;
			
			_dataTypeIcon.sprite = dataSource.Icon;
			
			_contentNameText.text = dataSource.Name;
			_contentCountText.gameObject.SetActive(false);
			_subLayersLayout.gameObject.SetActive(true);

			// Rows are appended as last sibling, so their on-screen order follows the enumeration
			// order of SubLayers.
			foreach (IEditableSublayer sb in dataSource.SubLayers)
			{
				DeleteContentItemUi ui = _itemPool.Get();
				ui.transform.SetParent(_subLayersLayout);
				ui.transform.SetAsLastSibling();
				ui.gameObject.SetActive(true);
				// Child rows are built with allowMoveObjects set to false, which hides their move
				// button. The callbacks are copied only after InitLayer, because InitLayer's Clear
				// nulls OnOpenPopup.
				ui.InitLayer(sb, false);
				ui.OnOpenPopup = OnOpenPopup;
				ui.OnMoveAllObjects = OnMoveAllObjects;

				_activeUi.Add(sb, ui);
			}
			
			SetTheme(ApplicationSettings.Theme.UiStyle);
		}

		public void InitLayer(IEditableSublayer layer, bool allowMoveObjects = true)
		{
			Clear();
			_dataSource = null;
			_layer = layer;
			
			_dataTypeIcon.sprite = layer.DataTypeInfo.Type.Sprite();
			
			_contentNameText.text = layer.Name;
			// For example, a layer with 3 objects gives "3 " followed by the type name that Name
			// returns for a count of 3.
			_contentCountText.text = $"{layer.NumberOfObjects} {layer.DataTypeInfo.Type.Name(false, layer.NumberOfObjects)}";
			_contentCountText.gameObject.SetActive(true);
			
			_subLayersLayout.gameObject.SetActive(false);
			
			// The button appears only when moving is allowed and the layer has at least one
			// object, so an empty layer never offers it.
			_openMoveObjectsPopupButton.gameObject.SetActive(allowMoveObjects && layer.NumberOfObjects > 0);
			
			SetTheme(ApplicationSettings.Theme.UiStyle);
		}

		public void SetTheme(IUiStyle style)
		{
			_dataTypeIcon.color = style.IconColor;
			_contentNameText.StyleText(TextType.Regular);
			_contentCountText.StyleText(TextType.Regular);
			
			_openMoveObjectsPopupButton.StyleSelectable(style, DropdownStyle.Secondary);

			foreach (DeleteContentItemUi ui in _activeUi.Values)
			{
				ui.SetTheme(style);
			}
		}

		/// <summary>
		/// Every object id in the layer is mapped to the layer's ContentId, and the popup is opened
		/// in multi-object mode. OnMoveLayer replaces any earlier handler, and the lambda reads the
		/// _layer field when it fires, not when the popup opened.
		/// </summary>
		private void SetMoveLayerPopup()
		{
			if (_layer == null)
			{
				return;
			}

			ChangeObjectLayerPopup popup = UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<ChangeObjectLayerPopup>();
			Dictionary<Guid, Guid> dict = new Dictionary<Guid, Guid>();

			foreach (Guid guid in _layer.LayerContent)
			{
				// Dictionary.Add throws if LayerContent yields the same Guid twice.
				dict.Add(guid, _layer.ContentId);
			}
			
			popup.InitMultiple(_layer.DataTypeInfo.Type, dict);
			OnOpenPopup?.Invoke(popup);
			
			popup.OnMoveLayer = toLayer =>
			{
				OnMoveAllObjects?.Invoke(_layer, toLayer);
			};
		}

		/// <summary>
		/// Clear does not reset OnMoveAllObjects, so a value set before an init survives it and is
		/// passed on to child rows.
		/// </summary>
		private void Clear()
		{
			_dataSource = null;
			_layer = null;
			OnOpenPopup = null;
			_activeUi.Values.ReturnToPool(_itemPool);
			_activeUi.Clear();
		}
	}
}
