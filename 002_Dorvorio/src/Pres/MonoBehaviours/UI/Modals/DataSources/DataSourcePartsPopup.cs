/*
 * Builds a right-aligned popup that lists data set parts as a tree, with source-name rows, owner
 * rows nested under them and bulleted description rows under each owner. Rows come from a pool and
 * are tracked in a list, so each InitParts call returns the previous rows before building new
 * ones. The same list lets theme changes reach every visible row.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Utils;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataSources
{
	public class DataSourcePartsPopup : PopupPanel
	{
		[SerializeField, Space]
		private RectTransform _partsContainer;
		[SerializeField]
		private DataSourceSetPartUi _partUiPrefab;
		private readonly List<DataSourceSetPartUi> _activeItems = new();
		private Pool<DataSourceSetPartUi> _itemsPool;

		private void InitBase()
		{
			// The pool doubles as the "already initialized" flag, so setup runs only on the first
			// InitParts call.
			if(_itemsPool != null)
				return;
			
			PreferredAlignment = Alignment.Right;
			// Rows are created under the container and hidden when returned; nothing happens on
			// get, so AddUi activates them itself.
			_itemsPool = new Pool<DataSourceSetPartUi>(() => Instantiate(_partUiPrefab, _partsContainer), _ => {}, i => i.gameObject.SetActive(false));
			BaseInit();
		}

		public void InitParts(IEnumerable<DataSetInfo> set)
		{
			InitBase();

			_activeItems.ReturnToPoolAndClear(_itemsPool);

			// The input is enumerated once per source and once per owner, so it is materialized
			// unless it is already an array.
			var data = set as DataSetInfo[] ?? set.ToArray();
			foreach (var sourceType in data.Select(s => s.SourceName).Distinct())
			{
				// Parts whose source name is null or whitespace get no source row, so their owner
				// rows sit directly in the container.
				var sourceTypeRTransform = _partsContainer;
				if (!sourceType.IsNullOrWhitespace())
					sourceTypeRTransform = AddUi(_partsContainer)
						.InitSourceType(sourceType)
						.RectTr();
				
				foreach (var owner in data.Where(s => string.Equals(s.SourceName, sourceType))
							 .Select(GetOwnerName).Distinct())
				{
					var ownerRTransform = AddUi(sourceTypeRTransform)
						.InitOwner(owner)
						.RectTr();

					// A null owner name matches only the parts of the source that have no
					// owner name, so each description lands under exactly one owner row.
					foreach (var info in data.Where(i => string.Equals(i.SourceName, sourceType) && string.Equals(GetOwnerName(i), owner)))
						AddUi(ownerRTransform).InitDescription(info.Description);
				}
			}
			
			DataSourceSetPartUi AddUi(RectTransform parent)
			{
				var item = _itemsPool.Get();
				item.RectTr().SetParent(parent);
				// A reused item may sit anywhere among its siblings, so it is moved to the end to
				// keep rows in creation order.
				item.transform.SetAsLastSibling();
				item.gameObject.SetActive(true);
				
				_activeItems.Add(item);

				return item;
			}
			
			
			// Forces the layout to update now, so the container's size matches the new rows in the
			// same frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_partsContainer);
		}

		/// <summary>
		/// Prefers the linked owner's name and falls back to the stored owner name when the owner
		/// or its name is null.
		/// </summary>
		private static string GetOwnerName(DataSetInfo info) => info.Owner?.Name ?? info.OwnerName;

		protected override void SetTheme2(Theme.IUiStyle style)
		{
			foreach (var item in _activeItems)
				item.SetTheme(style);
		}
	}
}
