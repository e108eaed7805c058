using System;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Dorvorio.Core.WindowsApplicationUi
{
	/// <summary>
	/// Polls the native window each frame and swaps the glyph between maximize and restore when the
	/// state flips.
	/// </summary>
	public class MaximizeButtonIcon : MonoBehaviour
	{
		public TextMeshProUGUI buttonText;

		// Maximize icon (Segoe MDL2 Assets)
		private const string ICON_MAXIMIZE = "\uE922";
		// Restore Down icon (Segoe MDL2 Assets)
		private const string ICON_RESTORE = "\uE923";

		// Win32 API
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern IntPtr GetActiveWindow();

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern bool IsZoomed(IntPtr hWnd);

		private IntPtr _hWnd;

		private bool _lastStateWasMaximized = false;

		void Start()
		{
			// The handle is taken once at Start, so it refers to whichever window was active at
			// that moment.
			_hWnd = GetActiveWindow();
		}

		void Update()
		{
			// Check maximize state
			bool isMaximized = IsZoomed(_hWnd);

			// Reflect in UI only if state changed
			if (isMaximized != _lastStateWasMaximized)
			{
				UpdateIcon(isMaximized);
				_lastStateWasMaximized = isMaximized;
			}
		}

		private void UpdateIcon(bool isMaximized)
		{
			// Change icon
			if (buttonText != null)
			{
				buttonText.text = isMaximized ? ICON_RESTORE : ICON_MAXIMIZE;
			}
		}
	}
}
