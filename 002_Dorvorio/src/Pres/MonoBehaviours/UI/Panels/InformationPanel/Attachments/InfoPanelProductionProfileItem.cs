/*
 * Shows one production profile as a row, fills its labels from an InfoPanelProductionProfile
 * wrapper, and offers a context menu of share, move, rename and delete actions once permissions
 * have loaded. Init must run first. It stores the layout type that decides which rows are visible,
 * and SetTheme reads that layout too. OpenMenu fills a shared static list, hands it to an
 * OptionsPopup and then clears it. Delete goes through a warning popup and then the portfolio
 * manager, whose callback either raises OnDeleted or turns input back on.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.Media;
using Dorvorio.Models.Permissions;
using Dorvorio.Models.Portfolios;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataSources;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.ProductionProfiles;
using Dorvorio.Startup;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments {
	public class InfoPanelProductionProfileItem : MonoBehaviour {
		[SerializeField]
		private CanvasGroup _canvasGroup;
		[SerializeField]
		private PermissionVisualizer _permissionVisualizer;
		[SerializeField]
		private Button _menuButton;
		[SerializeField]
		private ClickHandler _menuTrigger;

		[Header("ProductionInfo")]
		[SerializeField]
		private TMPro.TMP_Text _productionProfileLabel;
		[SerializeField]
		private Image _productionProfileIcon;

		[Header("ResourceClassInfo")]
		[SerializeField]
		private TMPro.TMP_Text _resourceClassLabel;
		[Header("Source")]
		[SerializeField]
		private TMPro.TMP_Text _sourceLabel;
		[Header("SheetName")]
		[SerializeField]
		private TMPro.TMP_Text _sheetNameLabel;
		[Header("Owner")]
		[SerializeField]
		private TMPro.TMP_Text _ownerLabel;

		[Header("Date Modified")]
		[SerializeField]
		private TMPro.TMP_Text _dateModified;

		[Header("YearRange")]
		[SerializeField]
		private TMPro.TMP_Text _yearLabel;

		[Header("File")]
		[SerializeField]
		private TMPro.TMP_Text _fileNameLabel;

		[Header("Sprites")]
		[SerializeField]
		private Sprite _shareSprite;
		[SerializeField]
		private Sprite _moveToSprite;
		[SerializeField]
		private Sprite _deleteSprite;
		[SerializeField]
		private Sprite _renameSprite;
		[SerializeField]
		private Image _menuBg;

		public Action OnDeleted { get; set; }

		private OptionsPopup _optionsPopup;
		/// <summary>
		/// The popup is looked up from the main canvas popups container on first use and cached by
		/// ??=, unless Init was already given one.
		/// </summary>
		private OptionsPopup _menuPopup => (_optionsPopup ??= AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>());
		private PopupsContainer Popups => AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer;

		private readonly BoolWatchable _sourceAreaHovered = new();

		private InfoPanelProductionProfile _productionProfileInfo;
		public InfoPanelProductionProfile ProductionProfileInfo => _productionProfileInfo;
		public string ProductionProfileName => _productionProfileInfo.ProductionProfileName;

		private Dorvorio.Shared.Models.ProductionProfiles.ProductionProfile _productionProfile;
		private ProfileSet _productionProfileSet;

		private ProdLayoutType LayoutType { get; set; }
		private InfoPanelFileItem.LinkType _linkType;
		private bool _baseInited;

		/// <summary>
		/// Returns this so a caller can create and configure the item in one expression.
		/// </summary>
		public InfoPanelProductionProfileItem Init(Dorvorio.Shared.Models.ProductionProfiles.ProductionProfile productionProfile, ProfileSet profileSet, ProdLayoutType layoutInfo, OptionsPopup optionsPopup = null) {
			LayoutType = layoutInfo;

			// The sheet-name row shows only in the InfoPanel layout, while the file-name row below
			// does the opposite.
			_sheetNameLabel.transform.parent.gameObject.SetActive(LayoutType == ProdLayoutType.InfoPanel);


			// Turns interaction back on, since DeleteProfile switches it off while a delete
			// request is pending.
			_canvasGroup.interactable = true;
			_productionProfile = productionProfile;
			_productionProfileInfo = new InfoPanelProductionProfile(productionProfile);
			_productionProfileSet = profileSet;

			_fileNameLabel.text = _productionProfileInfo.FileName;
			_productionProfileLabel.text = _productionProfileInfo.ProductionProfileName;
			_resourceClassLabel.text = _productionProfileInfo.ResourceClassName;
			_ownerLabel.text = _productionProfileInfo.Owner;
			_yearLabel.text = _productionProfileInfo.DateRange;
			// The sheet label is written only when its row is visible, which matches the SetActive
			// call above.
			if (LayoutType == ProdLayoutType.InfoPanel) {
				_sheetNameLabel.text = _productionProfileInfo.SheetName;
			}
			_sourceLabel.text = _productionProfileInfo.Source;
			_dateModified.text = _productionProfileInfo.DateModified;

			// A popup passed in takes the place of the lazily fetched one that _menuPopup would
			// otherwise return.
			if (optionsPopup != null) {
				_optionsPopup = optionsPopup;
			}

			//setup edit
			_permissionVisualizer.Init(_productionProfileInfo, true);
			// The menu trigger stays hidden until permissions arrive. The handler then registers
			// OpenMenu on the trigger and shows the trigger only outside the InfoPanel layout, so
			// the InfoPanel layout never gets a menu.
			_menuTrigger.gameObject.SetActive(false);
			_productionProfileInfo.PermissionLoader.OnPermissionsLoaded += () => {
				_menuPopup.AddTrigger(_menuTrigger, OpenMenu);
				_menuTrigger.gameObject.SetActive(LayoutType != ProdLayoutType.InfoPanel);
			};
			_fileNameLabel.transform.parent.gameObject.SetActive(LayoutType != ProdLayoutType.InfoPanel);


			SetTheme(ApplicationSettings.Theme.UiStyle);
			return this;
		}

		/// <summary>
		/// Scratch buffer shared by every instance. OpenMenu fills it, passes it to the popup and
		/// clears it straight after, so each menu starts from an empty list.
		/// </summary>
		private static readonly List<IMenuRow> _optionsCache = new();
		public void RefreshPermissionVisualizer() {
			_permissionVisualizer.RefreshPermissions();
		}

		private void OpenMenu() {
			var name = ProductionProfileName;
			var note = "";

			// Without loaded permissions no rows are built and the popup is not initialised, so
			// the click does nothing.
			if (_productionProfileInfo.PermissionLoader?.Permissions != null) {
				Func<ChangeProfileSetPopup> changeProfileSetPopupFunc = Popups.GetPopup<ChangeProfileSetPopup>;
				var permissions = _productionProfileInfo.PermissionLoader.Permissions;
				ShareLevel shareLevel = permissions == null ? (ShareLevel)0 : permissions.ShareLevel;

				_optionsCache.Add(new MenuRowText(name, MenuRowTextType.Header));

				//only add note if any text
				if (!note.IsNullOrWhitespace() && note != name) {
					_optionsCache.Add(new MenuRowText(note, MenuRowTextType.Note));
				}

				_optionsCache.Add(new MenuRowSpacing(SpacingType.SeparatorLine));

				//share options
				_optionsCache.Add(new SubMenu(
					SharePopup.GetShareOptionName(shareLevel),
					_shareSprite,
					Popups.GetPopup<SharePopup>,
					popup => {
						// Closes the other content popups first so that only the share popup stays
						// open.
						Popups.GetPopupNullable<DeleteContentPopup>()?.Hide();
						Popups.GetPopupNullable<RenameContentPopup>()?.Hide();
						Popups.GetPopupNullable<ReParentLayerPopup>()?.Hide();
						Popups.GetPopupNullable<DataSourcePartsPopup>()?.Hide();
						// Reads permissions again when the share popup opens rather than reusing
						// the share level captured when the menu was built.
						var currentPermissions = _productionProfileInfo.PermissionLoader.Permissions;
						(popup as SharePopup).InitPermissions(_productionProfileInfo.PermissionLoader, _productionProfile.Name, _productionProfile.ContentId, currentPermissions == null ? (ShareLevel)0 : currentPermissions.ShareLevel);
					}));

				// Move and rename are offered only when the user can write; the share entry is
				// always present.
				if (_productionProfileInfo.PermissionLoader.Permissions.CanWrite) {
					_optionsCache.Add(new SubMenu(
					"Move to profile set",
					_moveToSprite,
					changeProfileSetPopupFunc,
					popup => {
						(popup as ChangeProfileSetPopup)?.InitProfileSet(_productionProfile);
					}));
					_optionsCache.Add(new SubMenu(
						"Rename",
						_renameSprite,
						Popups.GetPopup<RenameContentPopup>,
						popup => {
							Popups.GetPopupNullable<SharePopup>()?.Hide();
							Popups.GetPopupNullable<DeleteContentPopup>()?.Hide();
							Popups.GetPopupNullable<ReParentLayerPopup>()?.Hide();
							Popups.GetPopupNullable<DataSourcePartsPopup>()?.Hide();
							(popup as RenameContentPopup).InitProfile(_productionProfile, _productionProfileSet, (newName) => {
								// After a rename, both the visible label and the wrapper's name
								// are updated, so ProductionProfileName returns the new name.
								_productionProfileLabel.text = newName;
								_productionProfileInfo.UpdateName(newName);
							});
						}
						));
				}
				//permissions handle admin privileges
				if (_productionProfileInfo.PermissionLoader.Permissions.IsAdmin) {
					// Delete is offered only to admins, and it opens a confirmation warning
					// instead of deleting at once.
					_optionsCache.Add(new LabeledAction(
						"Delete",
						_deleteSprite,
						() => {
							DeleteLayerWarning(null);
						}));
				}
				// The popup gets the buffered rows, and the buffer is emptied as soon as this call
				// returns.
				_menuPopup.Init(_optionsCache, Alignment.Right, 130f);
				_optionsCache.Clear();
			}
		}

		/// <summary>
		/// Depends on LayoutType to decide whether the sheet label is styled, so it has to run
		/// after Init has set the layout; Init calls it as its last step.
		/// </summary>
		public void SetTheme(IUiStyle style) {
			_fileNameLabel.StyleText(TextType.Regular);
			_sourceLabel.StyleText(TextType.Regular);
			if (LayoutType == ProdLayoutType.InfoPanel) {
				_sheetNameLabel.StyleText(TextType.Regular);
			}
			_dateModified.StyleText(TextType.Regular);
			_productionProfileLabel.StyleText(TextType.Regular);
			_resourceClassLabel.StyleText(TextType.Regular);
			_ownerLabel.StyleText(TextType.Regular);
			_yearLabel.StyleText(TextType.Regular);

			_productionProfileIcon.color = style.IconColor;
			_menuButton.SetSelectableColors(SelectableStyle.Icon);

			_menuBg.color = style.UiLight;
		}

		private void DeleteProfile() {
			// Input is blocked so the menu cannot be used again while the request is in flight.
			_canvasGroup.interactable = false;

			var profilePortfolioManager = DataManagerFactory.GetPortfolioManager();

			profilePortfolioManager.DeleteProductionProfile(_productionProfile, (success, message) => {
				// On success, input stays disabled and OnDeleted lets the owner remove this item.
				// On failure, input is re-enabled and the manager's message is logged.
				if (success) {
					OnDeleted?.Invoke();

					Debug.Log($"Successfully deleted {_productionProfile.Name} production profile");
				}
				else {
					_canvasGroup.interactable = true;
					Debug.LogError($"Failed deleting production profile. {message}");
				}
			});
		}

		/// <summary>
		/// Closes the other content popups, then shows the delete warning anchored to the options
		/// popup's rect, with DeleteProfile as the confirm action.
		/// </summary>
		private void DeleteLayerWarning(PopupPanel popup) {
			Popups.GetPopupNullable<SharePopup>()?.Hide();
			Popups.GetPopupNullable<RenameContentPopup>()?.Hide();
			Popups.GetPopupNullable<ReParentLayerPopup>()?.Hide();
			Popups.GetPopupNullable<DataSourcePartsPopup>()?.Hide();

			AppManagers.UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(
				_menuPopup.RectTr(),
				DeleteProfile,
				"Delete",
				"Cancel",
				"",
				125f);
		}
	}
}
