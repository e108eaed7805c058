/*
 * Shows one image of an information panel as a list item, with a loading spinner, an error text,
 * hover controls, a download button, a share/delete options menu and a lightbox opened by
 * clicking. The item binds to its content in one of two ways. The first Init takes an entry of an
 * ImageCollectionLoader and follows its sprite updates and failure flag through event
 * subscriptions. The second Init shows a sprite that is already loaded. Both run InitBase once to
 * wire the menu and download handlers. SetIsLoading, SetError and SetHasImage keep the spinner,
 * the error text and the image tint consistent with each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dorvorio.Core.Managers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Models.Media;
using Dorvorio.Models.Permissions;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel
{
	public class InfoPanelImageItem : MonoBehaviour, IPointerClickHandler , IPointerEnterHandler , IPointerExitHandler
	{
		[SerializeField] private Button _menuButton;
		[SerializeField] private ClickHandler _menuTrigger;
		[SerializeField] private PermissionVisualizer _permissionVisualizer;
		[Space, SerializeField] private Image _loadingIcon;

		[SerializeField] private TMP_Text _errorText;
		[SerializeField] private ImageFitter _imageFitter;
		[SerializeField] private FadeableElement _hoverElements;
		[SerializeField] private Button _downloadButton;
		public Action OnDeletedImage { get; set; }
		public UnityEngine.UI.Image Image => _imageFitter.Image;
		public bool HasImage => Image.sprite != null;

		/// <summary>
		/// Set only by the loader-based Init; clicking opens the lightbox slideshow on this
		/// collection at _imageIndex.
		/// </summary>
		ImageCollectionLoader _imageCollectionLoader;
		Dorvorio.Pres.MonoBehaviours.UI.Popups.UrlSprite _imageLoader;
		int _imageIndex;

		[Header("Sprites")]
		[SerializeField] Sprite _shareSprite;
		[SerializeField] Sprite _deleteSprite;
		ImageWithFileName _imageFileData;

		static PopupsContainer _popups;
		/// <summary>
		/// Resolved on first use and then shared by every item, since the backing field is static.
		/// </summary>
		static PopupsContainer Popups => _popups ?? (_popups = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer);
		OptionsPopup OptionsPopup => Popups.GetPopup<OptionsPopup>();

		/// <summary>
		/// Tint applied to the image while no sprite is shown; taken from the theme in SetTheme.
		/// </summary>
		Color _noImageColor;

		public string FileName => _imageFileData.FileName;


		/// <summary>
		/// Guards InitBase so the menu trigger and download listener are wired once, even when Init
		/// is called again on a reused item.
		/// </summary>
		bool _baseInited;
		void InitBase()
		{
			if(_baseInited) return;
			_baseInited = true;

			// Resets the item first: no sprite, download disabled, error and spinner hidden.
			Clear();

			_hoverElements.HideImmediate();

			OptionsPopup.AddTrigger(_menuTrigger, OpenMenu);

			// eye/download handler
			_downloadButton.onClick.RemoveAllListeners();
			_downloadButton.onClick.AddListener(SaveImage);

		}


		public InfoPanelImageItem Init(ImageCollectionLoader imageCollectionLoader, int index, ImageWithFileName imageFileData)
		{
			InitBase();
			// urlSprite can come back null; then nothing is subscribed below and the old loader is
			// still unhooked.
			imageCollectionLoader.TryGetUrlSprite(index, out UrlSprite urlSprite);

			// init image
			if(_imageLoader != null)
			{
				// Unhooks OnUpdated and the FailedLoading handler from the previous loader.
				_imageLoader.OnUpdated -= AssignImage;
				_imageLoader.FailedLoading.OnChanged -= SetError;
			}
			if(urlSprite != null)
			{
				urlSprite.OnUpdated += AssignImage;
				urlSprite.FailedLoading.OnChanged += SetError;
				SetIsLoading(!urlSprite.IsLoaded);
				// Applies the loader's current failure state at once instead of waiting for its
				// next change.
				SetError(urlSprite.FailedLoading);
			}

			// Kept so that the next Init can unhook these handlers from this loader.
			_imageCollectionLoader = imageCollectionLoader;
			_imageLoader = urlSprite;
			_imageIndex = index;
			_imageFileData = imageFileData;
			_permissionVisualizer.Init(imageFileData, true);
			SetIsLoading(false);

			SetTheme(ApplicationSettings.Theme.UiStyle);
			return this;
		}

		public InfoPanelImageItem Init(ImageWithFileName img)
		{
			InitBase();

			_imageFileData = img;

			_permissionVisualizer.Init(img, true);
			AssignImage(img.Image);

			SetTheme(ApplicationSettings.Theme.UiStyle);

			return this;
		}

		public void SetTheme(IUiStyle style)
		{
			_downloadButton.StyleSelectable(style);
			_menuButton.StyleSelectable(style);
			
			_loadingIcon.GetComponent<Image>().color = style.IconColor;
			_errorText.StyleText(TextType.Regular);
			
			_noImageColor = style.UiMediumDark;
			// Reapplies the tint, because the no-image colour may have changed with the style.
			SetHasImage(Image.sprite != null);
		}

		void AssignImage(Sprite image)
		{
			Image.sprite = image;
			SetHasImage(image != null);
			_imageFitter.FitImage();
			SetIsLoading(false);

			// A null sprite leaves any shown error in place.
			if(HasImage)
			{
				SetError(false);
			}

			_downloadButton.interactable = HasImage;
		}

		void SetHasImage(bool hasImage)
		{
			// White leaves the sprite's own colours unchanged, since Image multiplies its colour
			// into the sprite.
			Image.color = hasImage ? Color.white : _noImageColor;
		}

		void SetIsLoading(bool isLoading)
		{
			_loadingIcon.gameObject.SetActive(isLoading);
			// Loading and error exclude each other. SetError(true) calls SetIsLoading(false), and
			// SetIsLoading(true) calls SetError(false). Each calls the other only with false, so
			// the mutual calls end after one step.
			if(isLoading)
			{
				SetError(false);
			}
		}

		public void SetError(bool hasError)
		{
			_errorText.gameObject.SetActive(hasError);

			if (hasError)  
			{
				SetIsLoading(false);
				SetHasImage(false);
			}
		}

		void OpenMenu()
		{
			OptionsPopup.PreferredAlignment = Alignment.Right;
			// The rows are rebuilt on every open, so the share level and admin check read the
			// current permissions.
			OptionsPopup.Init(BuildMenu(), Alignment.Right, 130);
		}


		public void OnPointerClick(PointerEventData eventData)
		{
			// Clicks are ignored while no sprite is shown.
			if(!HasImage) return;
			AppManagers.UiManager.Instance.Modals.GetModal<LightboxModal>()
				.SetSlideshow(_imageCollectionLoader, _imageIndex, ImageFitSetting.Padding);
		}

		void DeleteFile()
		{
			var webClient = AppManagers.SessionManager.Instance.WebClient;
			// On success the item deactivates itself and raises OnDeletedImage; on failure it only
			// logs.
			webClient.DeleteFileAndFileRef(_imageFileData.ContentId, (req, res) =>
			{
				if(res != null && res.IsSuccess)
				{
					gameObject.SetActive(false);
					OnDeletedImage?.Invoke();
				}
				else {
					Debug.LogError("Failed deleting image. " + res.FormatMessage());
				}
			});
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			_hoverElements.Show();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			_hoverElements.Hide();
		}

		void SaveImage()
		{
			// The extension is stripped before saving, e.g. "photo.png" becomes "photo".
			string fileNameWoEnding = Path.GetFileNameWithoutExtension(_imageFileData.FileName);
			AppManagers.UploadManager.Instance.SaveImageToDisk(fileNameWoEnding, _imageFileData.Url);
		}


		/// Remove image
		public InfoPanelImageItem Clear()
		{
			// A null sprite makes HasImage false, which disables the download button.
			Image.sprite = null;
			
			_downloadButton.interactable = HasImage;
			SetError(false);
			SetIsLoading (false);
			return this;
		}

		IEnumerable<IMenuRow> BuildMenu()
		{
			// The share level falls back to 0 while permissions are not loaded. The second lambda
			// passes the same level, the permission loader and the file identity into the share
			// popup.
			yield return new SubMenu(SharePopup.GetShareOptionName((ShareLevel)(_imageFileData.PermissionLoader.Permissions?.ShareLevel ?? 0)), _shareSprite, () => Popups.GetPopup<SharePopup>(), popup =>
			{
				SharePopup sharePopup = popup as SharePopup;
				sharePopup.InitPermissions(_imageFileData.PermissionLoader, _imageFileData.FileName, _imageFileData.ContentId, (ShareLevel)(_imageFileData.PermissionLoader.Permissions?.ShareLevel ?? 0));
			});


			// Delete is offered only when the permissions are loaded and grant admin; otherwise a
			// note row is shown.
			if(_imageFileData.PermissionLoader.Permissions?.IsAdmin ?? false)
			{
				yield return new LabeledAction("Delete", _deleteSprite, DeleteFile);
			}
			else
			{
				yield return new MenuRowText("Only admin can delete", MenuRowTextType.Note);
			}
		}
	}
}
