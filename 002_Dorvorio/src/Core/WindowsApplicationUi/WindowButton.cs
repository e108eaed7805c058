using System;
using DG.Tweening;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Core.WindowsApplicationUi
{
	/// <summary>
	/// One title bar button; type decides its hover colours and which CustomTitleBar action it
	/// runs.
	/// </summary>
	public class WindowButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
	{

		[Header("Settings")] public WindowButtonType type;
		[Header("References")] public Image background;
		public TextMeshProUGUI icon;
		private Color _hoverColor;
		private Color _clickColor;

		private Color _themeIconColor = Color.white;

		// Win11 standard close button red
		private readonly Color _closeRed = new Color32(196, 43, 28, 255);
		// Win11 standard close button pressed red
		private readonly Color _closeRedClick = new Color32(179, 40, 26, 255);

		// Maximize/restore icon (assign in Inspector)
		[SerializeField] private Sprite _maximizeIcon;
		[SerializeField] private Sprite _restoreIcon;

		private Image _iconImage;

		// Parent script reference
		private CustomTitleBar _titleBar;

		/// <summary>
		/// Initialize button (called from CustomTitleBar)
		/// </summary>
		public void Initialize(ITheme theme, CustomTitleBar titleBar)
		{
			_titleBar = titleBar;
			_themeIconColor = theme.UiStyle.IconColor;
			// The background stays clear until the pointer hovers, and the icon keeps the theme
			// colour.
			background.color = Color.clear;
			icon.color = _themeIconColor;
			if (type == WindowButtonType.Close)
			{
				_hoverColor = _closeRed;
				_clickColor = _closeRedClick;
			}
			else
			{
				// Switch hover color based on theme
				float hoverThemeAlpha = 0.2f;
				// A white or black overlay is picked so the hover stays visible against a dark or
				// light theme.
				_hoverColor = IsDarkMode() ?
					new Color(1, 1, 1, hoverThemeAlpha) :
					new Color(0, 0, 0, hoverThemeAlpha);

				//If the alpha is low, it will be almost invisible.
				_clickColor = IsDarkMode() ?
					new Color(1, 1, 1, hoverThemeAlpha * 2) :
					new Color(0, 0, 0, hoverThemeAlpha * 2);
			}
		}

		/// <summary>
		/// Update maximize button icon based on window state
		/// </summary>
		public void SetMaximizedState(bool isMaximized)
		{
			// _iconImage is only read here; while it is null this method changes nothing.
			if (_iconImage != null)
			{
				_iconImage.sprite = isMaximized ? _restoreIcon : _maximizeIcon;
			}
		}

		private bool IsDarkMode()
		{
			// Every theme other than index 1 is treated as dark
			return ApplicationSettings.Theme.Index != 1;
		}

		/// <summary>
		/// Hover start
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData)
		{
			background.color = _hoverColor;
		}

		/// <summary>
		/// Hover end
		/// </summary>
		public void OnPointerExit(PointerEventData eventData)
		{
			background.color = Color.clear;
			icon.color = _themeIconColor;
		}

		/// <summary>
		/// Click start (mouse down)
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
			// Consume event to prevent propagation to TitleBar
			eventData.Use();

			// Pressed state
			background.color = _clickColor;

			// Execute action based on button type
			switch (type)
			{
				case WindowButtonType.Close:
					_titleBar.CloseClick();
					break;
				case WindowButtonType.Maximize:
					_titleBar.MaximizeClick();
					break;
				case WindowButtonType.Minimize:
					_titleBar.MinimizeClick();
					break;
			}
		}

		/// <summary>
		/// Mouse button release
		/// </summary>
		public void OnPointerUp(PointerEventData eventData)
		{
			// Return to hover state
			background.color = _hoverColor;
		}
	}
}
