/*
 * Shows ownership shares for one item as a popup with optional info rows, a source dropdown, a
 * donut chart, a list of companies and an optional owner link. Init must run first because it
 * builds the company row pool and the dropdown listener. InitOwnership stores the shares and
 * ownership sets, switches between the data view and the no-data text, and fills the dropdown.
 * RefreshOwnership then rebuilds the view for the share picked in the dropdown. The dropdown index
 * is used directly as an index into _shares, so the options must stay in the same order as
 * _shares.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.Internal.InfoPanels;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
	public class OwnershipPopup : PopupPanel
	{
		[SerializeField] 
		private LabeledSymbolLayout _infoLayout;
		[SerializeField] 
		private LabeledElement _labeledSourceDropdown;
		[SerializeField]
		private WMG_GraphRenderer _pieChartRenderer;
		[SerializeField] 
		private RectTransform _companyLayout;
		[SerializeField, Space]
		private RectTransform _ownerContainer;
		[SerializeField]
		private TMP_Text _ownerText;
		[SerializeField]
		private MapObjectIdentifierButton _ownerRefUi;
		[SerializeField, Space] 
		private TMP_Text _noDataText;
		
		[Header("Prefab")]
		[SerializeField]
		private LabeledSymbol _companyItemPrefab;
		
		private readonly List<LabeledSymbol> _activeCompanyItems = new List<LabeledSymbol>();
		private Pool<LabeledSymbol> _companyItemPool;

		private LicenseesState[] _shares;
		private OwnershipSet[] _ownershipSetsDependency;

		public override void Init()
		{
			PreferredAlignment = Alignment.Right;
			// The factory creates each row under _companyLayout and passes the pool and the active
			// list to BaseInit. The last callback hides a row.
			_companyItemPool = new Pool<LabeledSymbol>(
				() => Instantiate(_companyItemPrefab, _companyLayout)
					.BaseInit(LabeledSymbol.FitWidthSetting.FitParent, _companyItemPool, _activeCompanyItems),
				_ => {},
				i => i.gameObject.SetActive(false));

			// The new index is ignored here because RefreshOwnership reads the dropdown value
			// itself.
			_labeledSourceDropdown.DropdownTmp.onValueChanged.AddListener(i =>
			{
				RefreshOwnership();
			});
		}

		protected override void SetTheme2(IUiStyle style)
		{
			_infoLayout.SetTheme(style);
			_labeledSourceDropdown.SetTheme(style);
			_pieChartRenderer.SetTheme(style);
			_noDataText.StyleText(TextType.Regular);
			_noDataText.fontStyle = FontStyles.Italic;
			_noDataText.SetAlpha(0.5f);

			foreach (LabeledSymbol ls in _activeCompanyItems)
				ls.SetTheme(style);
			
			_ownerText.StyleText(TextType.Regular);
			_ownerRefUi.SetTheme(style);
		}

		public void InitOwnership(ILabelPair[] infoRows, LicenseesState[] shares, OwnershipSet[] ownershipSets)
		{
			Clear();
			// The info layout is hidden when there are no info rows.
			_infoLayout.gameObject.SetActive(infoRows.HasContent());
			if (infoRows.HasContent())
				_infoLayout.InitRows(infoRows);
			
			_shares = shares;
			_ownershipSetsDependency = ownershipSets;
			// A null shares array, or one where no entry has data, shows the no-data text and
			// leaves the dropdown alone.
			bool hasData = _shares != null && _shares.HasAny(s => s.HasData);
			SetHasData(hasData);
			
			if (!hasData)
				return;

			// Each option is the name of the ownership set whose ContentId equals that share's
			// ParentSetId, or null if none matches. For example, shares with parent sets A and B
			// give the options [name of A, name of B], so option 1 selects _shares[1].
			_labeledSourceDropdown.DropdownTmp.SetOptions(
				shares.Select(licensees => _ownershipSetsDependency
					.FirstOrDefault(os => os.ContentId == licensees.ParentSetId)?.Name));

			RefreshOwnership();
		}

		private void RefreshOwnership()
		{
			_activeCompanyItems.ReturnToPoolAndClear(_companyItemPool);
			LicenseesState sharedBy = _shares[_labeledSourceDropdown.DropdownTmp.value];
			// Rows are sorted by descending share, so shares of 40 and 60 list the 60% company
			// first.
			ILabelPair[] companies = sharedBy.Licensees
				.OrderByDescending(s => s.CompanyShare)
				.Select(c => new LabelContentPair(new ColorLabelPair(c.CompanyName, c.CompanyColor), $"{c.CompanyShare}%")).ToArray();
			
			// Labels are hidden because the company rows below already name each slice.
			_pieChartRenderer.InitPieGraph(new PieGraphModel(
				SerializablePieGraphModel.PieType.Donut,
				sharedBy.Licensees
					.Select(c => new PieGraphModel.PieItem(c.CompanyName, c.CompanyShare, c.CompanyColor))
					.ToArray())
			{
				HideLabels = true
			}, false, false);
			
			foreach(ILabelPair c in companies)
			{
				LabeledSymbol companyItem = _companyItemPool.Get().Init(c);
				// Pooled rows may come back in any order, so each one is moved to the end to keep
				// the sorted order in the layout.
				companyItem.RectTr.SetAsLastSibling();
				companyItem.gameObject.SetActive(true);
				_activeCompanyItems.Add(companyItem);
			}

			bool showOwner = sharedBy.ParentMapObjectId != null;
			_ownerContainer.gameObject.SetActive(showOwner);
			if (showOwner)
				_ownerRefUi.Init(sharedBy.ParentMapObjectId, false);
			
			// The layout is rebuilt at once so the popup resizes to the new rows in this frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
		}

		private void SetHasData(bool hasData)
		{
			_noDataText.gameObject.SetActive(!hasData);
			_labeledSourceDropdown.gameObject.SetActive(hasData);
			_pieChartRenderer.gameObject.SetActive(hasData);
			_companyLayout.gameObject.SetActive(hasData);
			LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
		}

		private void Clear()
		{
			// The value is set without notifying, so the listener does not refresh from the
			// previous _shares, and every new set of shares opens on its first source.
			_labeledSourceDropdown.DropdownTmp.SetValueWithoutNotify(0);
			_activeCompanyItems.ReturnToPoolAndClear(_companyItemPool);
		}
	}
}
