/*
 * Drives one row of the advanced filters panel for a boolean filter, and the row's toggle holds
 * the filter's value. The row's options menu offers share, edit or view, and delete actions,
 * chosen by the filter's permissions. InitController fills in the description, forwards toggle
 * changes through OnChanged, and builds the options once permissions are loaded. Edit, view and
 * remove each look up the matching FilterSpecs by ContentId in FilterManager. The popups container
 * and options popup are static and shared by every row, so each row reloads its own menu into the
 * popup when triggered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Models.Permissions;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel.FilterControllers;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.CustomFilterPanel
{
	public class CustomFilterPrefab : FilterController<bool, bool>
	{
		[Space]
		[SerializeField] private Toggle _filterToggle;
		[SerializeField] private TMP_Text _filterDescriptionText;
		[SerializeField] private Button _editFilterBtn;
		[SerializeField] private Button _removeFilterBtn;
		[SerializeField] private Image _bgImage;
		[SerializeField] private PermissionVisualizer _permissionVisualizer;
		[SerializeField] private Button _optionsButton;
		[SerializeField] private EventTrigger _optionsTrigger;
		
		private static PopupsContainer _popups;
		/// <summary>
		/// Fetches the container on first use, and again whenever the cached reference tests false.
		/// </summary>
		private static PopupsContainer Popups
		{
			get
			{
				if (!_popups) return _popups = UiManager.Instance.Canvases.MainCanvas.PopupsContainer;
				return _popups;
			}
		}

		private static OptionsPopup _optionsPopup;
		private string _filterDescription;
		/// <summary>
		/// One list reused by all rows while a menu is built. Each row copies it into
		/// _optionsMenuContent, so the next row's Clear does not change an earlier row's menu.
		/// </summary>
		private static readonly List<IMenuRow> _optionsCache = new();
		private IMenuRow[] _optionsMenuContent;
		private static OptionsPopup OptionsPopup => _optionsPopup ?? (_optionsPopup = UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>());
		protected override Action OnChanged { get; set; }
		private FilterSpecs Filter { get; set; }

		protected override void InitController()
		{
			CheckPermission();
			// A null or empty description falls back to a fixed placeholder.
			_filterDescription = string.IsNullOrEmpty(Model.Description)
				? "No description available"
				: Model.Description;
			_filterDescriptionText.text = _filterDescription;
			_filterToggle.onValueChanged.AddListener(_ => OnChanged?.Invoke());
			_removeFilterBtn.onClick.AddListener(RemoveFilterFromPanel);
			// Opening the options popup from this row calls SetOptionsPopup, which loads this
			// row's menu into the shared popup.
			OptionsPopup.AddTrigger(_optionsTrigger, SetOptionsPopup);
		}

		protected override void SetThemeInherited(IUiStyle style)
		{
			_filterDescriptionText.StyleText(TextType.Regular);
			_bgImage.color = style.UiDark;
			_bgImage.sprite = style.UiElements.ButtonFill;

			_editFilterBtn.GetComponentInChildren<Image>().color = style.IconColor;
			_removeFilterBtn.GetComponentInChildren<Image>().color = style.IconColor;
			_optionsButton.GetComponentInChildren<Image>().color = style.IconColor;
		}

		protected override void SetControllerValue(bool value)
		{
			_filterToggle.isOn = value;
		}

		private void RemoveFilterFromPanel()
		{            
			// When several specs share the ContentId, the last one is the one deactivated.
			Filter = FilterManager.Instance.CurrentAvailableFiltersSpec.LastOrDefault(f => f.ContentId == Model.ContentId);
			FilterManager.Instance.DeactivateFilter(Filter);
		}

		protected override bool Value()
		{
			return _filterToggle.isOn;
		}

		private void EditFilter()
		{
			var advancedFilterModal = GetAdvanceFilterModal();
			if (Filter != null)
				advancedFilterModal.OpenAndEditFilter(Filter, false);
		}

		private AdvancedFilterModal GetAdvanceFilterModal()
		{
			// Stores the found spec in Filter, which EditFilter and ViewFilter check afterwards.
			// When no spec matches, the modal is returned without being opened or put into edit
			// mode.
			Filter = FilterManager.Instance.CurrentAvailableFiltersSpec.LastOrDefault(f => f.ContentId.Equals(Model.ContentId));
			AdvancedFilterModal filterModal = UiManager.Instance.Modals.GetModal<AdvancedFilterModal>();
			if (Filter is null) return filterModal;
			if(!filterModal.IsOpen)  UiManager.Instance.Canvases.MainCanvas.ModalsContainer.Open<AdvancedFilterModal>();
			filterModal.IsInEditMode = true;
			return filterModal;
		}

		private void ViewFilter()
		{
			AdvancedFilterModal advancedFilterEditorModal = GetAdvanceFilterModal();
			if (Filter != null)
				advancedFilterEditorModal.OpenAndEditFilter(Filter, true);
		}
		private void CheckPermission()
		{
			// A model that is not a permission model gets no permission visualizer and no options
			// setup.
			if (FilterModel is not PermissionFilterModel<bool,bool> model)
			{
				UnityEngine.Debug.LogError("Unable to case FilterModel to PermissionFilterModel.");
				return;
			}

			_permissionVisualizer.Init(model, true);
			// The options button stays hidden until permissions are available; SetOptions shows
			// it.
			_optionsButton.gameObject.SetActive(false);
			var loadedPermission = model.PermissionLoader;
			// If permissions are already loaded, the menu is built now; otherwise it is built when
			// OnGotPermissions fires.
			if(loadedPermission is { Permissions: not null })
			{
				SetOptions(model.PermissionLoader.Permissions);
				return;
			}
			model.PermissionLoader.OnGotPermissions += SetOptions;
		}

		private void SetOptions(IContentPermissions permissions)
		{
			if (permissions == null) return;
			if (_optionsButton == null) return;
			_optionsButton.gameObject.SetActive(true);
			SetOptionItem(permissions);
		}
		private void SetOptionItem(IContentPermissions permission)
		{
			if (_optionsButton == null || permission == null) return;
			// Only a visible options button gets a menu; SetOptions makes sure of this by
			// activating the button first.
			if (_optionsButton.gameObject.activeSelf is false) return;
			UserInterfaceIconSet icons = LocalApplicationSettings.UiIcons;
			_optionsButton.image.raycastTarget = true;
			_optionsCache.Clear();

			// The menu order is: name header, separator line, share submenu, then Edit or View,
			// then Delete for admins.
			_optionsCache.Add(new MenuRowText(Model.Name ?? "", MenuRowTextType.Header));
			_optionsCache.Add(new MenuRowSpacing(SpacingType.SeparatorLine));
			ShareLevel shareLevel = ShareLevel.View;
			try
			{
			
				var filterModal = Model as PermissionFilterModel<bool, bool>;
				var perms = filterModal.PermissionLoader.Permissions;
				// The share level comes from the loader's current permissions, falling back to 0
				// when they are missing; the permission parameter is not used for this.
				shareLevel = (ShareLevel)(perms == null ? 0 : (int)perms.ShareLevel);
				// Creating the delegate Popups.GetPopup<SharePopup> runs the Popups getter, which
				// also fills _popups for SetShareDialog.
				_optionsCache.Add(new SubMenu(SharePopup.GetShareOptionName(shareLevel), icons.Share,
					Popups.GetPopup<SharePopup>, SetShareDialog));
				
			}
			catch (Exception e)
			{
				Debug.LogError($"Failed to get share option with: {shareLevel}but IContentPermissions share level is: {permission.ShareLevel}" +
				               $"\nMight be because of popup null reference too. Is popup null :{_popups == null}");
				Console.WriteLine(e);
				// The error is logged and then rethrown, so no menu is built for this row.
				throw;
			}

			// Rows with write access get Edit. Other rows get View only when the share level is
			// exactly View, so other levels without write access get neither action.
			if (permission.CanWrite)
			{
				_optionsCache.Add(new LabeledAction("Edit", icons.Edit, EditFilter));
			}
			else if ((ShareLevel)permission.ShareLevel == ShareLevel.View)
			{
				_optionsCache.Add(new LabeledAction("View", icons.Info, ViewFilter));
			}

			if (permission.IsAdmin)
			{
				// Delete opens a warning anchored to the options popup, with Delete and Cancel
				// choices, and passes DeleteFilter as its action.
				_optionsCache.Add(new LabeledAction("Delete", icons.Delete, () =>
				{
					UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(OptionsPopup.RectTr, DeleteFilter, "Delete", "Cancel", "", 125f);
				}));
			}

			// Takes a snapshot of the shared cache for this row.
			_optionsMenuContent = _optionsCache.ToArray();
			
			SetOptionsPopup();
		}
		private void SetShareDialog(PopupPanel popup)
		{
			// Hides other content popups that may be open before the share dialog is filled in.
			_popups.GetPopupNullable<DeleteContentPopup>()?.Hide();
			_popups.GetPopupNullable<RenameContentPopup>()?.Hide();
			_popups.GetPopupNullable<ReParentLayerPopup>()?.Hide();
			_popups.GetPopupNullable<Modals.DataSources.DataSourcePartsPopup>()?.Hide();
			var model = Model as PermissionFilterModel<bool, bool>;
			if(model!=null)
			{
				if (popup is not SharePopup sharePopup) return;
				// As in SetOptionItem, the share level falls back to 0 when permissions are
				// missing.
				var permissions = model.PermissionLoader.Permissions;
				sharePopup.InitPermissions(model.PermissionLoader, 
					Model.Name, Model.ContentId, (ShareLevel)(permissions == null ? 0 : (int)permissions.ShareLevel));
			}
		}
		private void SetOptionsPopup()
		{
			OptionsPopup.Init(_optionsMenuContent, Alignment.Right, 130f);
		}
		private void DeleteFilter()
		{
			// Does nothing when the model's data type has no content; a failed delete is only
			// logged.
			if (!ContentManager.Instance.TryGetDataTypeContent(Model.DataType, out var content)) return;
			content.DeleteFilter(Model.ContentId, isFilterDeleted =>
			{
				if (!isFilterDeleted)
				{
					Debug.LogError("Failed to delete filter");
				}
			});
		}
	}
}
