using Dorvorio.Pres.Theme;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dorvorio.Core.WindowsApplicationUi
{
	/// <summary>
	/// Title bar behaviour: applies the theme to its three buttons, forwards their clicks to
	/// WindowSystem, and starts a window drag from empty bar space.
	/// </summary>
	public class CustomTitleBar : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
	{
		[Header("Button Scripts")]
		public WindowButton _minimizeBtn;
		public WindowButton _maximizeBtn;
		public WindowButton _closeBtn;

		// Drag state
		private bool _isDragging = false;

		private void Start()
		{
			// Subscribed here and removed in OnDestroy so a destroyed bar gets no theme callbacks.
			ApplicationSettings.OnSetTheme += OnThemeChanged;

			// Use the already exposed Theme from ApplicationSettings
			if (ApplicationSettings.Theme != null)
			{
				// Applies the current theme at once, since OnSetTheme fires only on later changes.
				UpdateUITheme(ApplicationSettings.Theme.UiStyle);
			}

			// Subscribe to maximize state changes
			if (WindowSystem.Instance != null)
			{
				// WindowSystem.Instance must exist by Start, or maximize state changes are never
				// tracked for this bar.
				WindowSystem.Instance.OnMaximizedChanged += OnMaximizedStateChanged;
			}
		}

		private void OnThemeChanged(ITheme theme)
		{
			UpdateUITheme(theme.UiStyle);
		}

		private void UpdateUITheme(IUiStyle style)
		{
			// Buttons receive the whole theme and this bar as click target; any slot left empty in
			// the Inspector is skipped.
			if (_minimizeBtn) _minimizeBtn.Initialize(ApplicationSettings.Theme, this);
			if (_maximizeBtn) _maximizeBtn.Initialize(ApplicationSettings.Theme, this);
			if (_closeBtn) _closeBtn.Initialize(ApplicationSettings.Theme, this);
		}

		private void OnDestroy()
		{
			ApplicationSettings.OnSetTheme -= OnThemeChanged;

			// Unsubscribe from maximize state changes
			if (WindowSystem.Instance != null)
			{
				WindowSystem.Instance.OnMaximizedChanged -= OnMaximizedStateChanged;
			}
		}

		private void OnMaximizedStateChanged(bool isMaximized)
		{
			// Update maximize button icon
			if (_maximizeBtn != null)
			{
				_maximizeBtn.SetMaximizedState(isMaximized);
			}
		}

		/// <summary>
		/// Reset drag flag when mouse is released
		/// </summary>
		public void OnPointerUp(PointerEventData eventData)
		{
			_isDragging = false;
		}

		#region IPointerDown/Drag/Click Implementation

		/// <summary>
		/// Called when clicking on the title bar (not on buttons)
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
			// Skip if event was used by another UI
			if (eventData.used) return;

			// Skip if clicking on resize border
			if (WindowSystem.Instance != null && WindowSystem.Instance.IsOnResizeBorder) return;

			// Check if clicking on button area
			if (IsClickOnButton(eventData)) return;

			// clickCount is checked for 2, so only a double press on empty bar space toggles
			// maximize.
			if (eventData.clickCount == 2)
			{
				WindowSystem.Instance.MaximizeToggle();
				return;
			}
		}

		/// <summary>
		/// Called when dragging the title bar
		/// </summary>
		public void OnDrag(PointerEventData data)
		{
			// Events already consumed, such as presses on a WindowButton, never start a drag.
			if (data.used) return;
			// Skip if resizing with border
			if (WindowSystem.Instance != null && WindowSystem.Instance.IsOnResizeBorder) return;

			// Also skip if movement is too small (prevent click being treated as drag)
			if (Vector2.Distance(data.pressPosition, data.position) < 20f) return;

			// DragWindow is called once per press; _isDragging stays set until OnPointerUp clears
			// it.
			if (!_isDragging)
			{
				_isDragging = true;
				WindowSystem.Instance.DragWindow();
			}
		}

		/// <summary>
		/// Check if click was on a button
		/// </summary>
		private bool IsClickOnButton(PointerEventData eventData)
		{
			// IsChildOf also matches the button itself, so a hit on the button or any child
			// counts.
			var hitObject = eventData.pointerCurrentRaycast.gameObject;
			if (hitObject == null) return false;

			// Check if on each button
			if (_minimizeBtn != null && hitObject.transform.IsChildOf(_minimizeBtn.transform))
				return true;
			if (_maximizeBtn != null && hitObject.transform.IsChildOf(_maximizeBtn.transform))
				return true;
			if (_closeBtn != null && hitObject.transform.IsChildOf(_closeBtn.transform))
				return true;

			return false;
		}

		#endregion

		#region Title Bar Button Methods

		/// <summary>
		/// Minimize button click handler
		/// </summary>
		public void MinimizeClick()
		{
			WindowSystem.Instance.Minimize();
		}

		/// <summary>
		/// Maximize/Restore button click handler
		/// </summary>
		public void MaximizeClick()
		{
			WindowSystem.Instance.MaximizeToggle();
		}

		/// <summary>
		/// Close button click handler
		/// </summary>
		public void CloseClick()
		{
			WindowSystem.Instance.CloseApp();
		}

		#endregion
	}
}
