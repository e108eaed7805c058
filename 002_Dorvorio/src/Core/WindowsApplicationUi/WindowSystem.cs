using System;
using UnityEngine;

namespace Dorvorio.Core.WindowsApplicationUi
{
    /// <summary>
    /// Which window action a title bar button performs.
    /// </summary>
    public enum WindowButtonType
    {
        Close,
        Maximize,
        Minimize
    }

    /// <summary>
    /// The application window behind the custom title bar: maximise, minimise, drag and close.
    /// Present only in scenes that use the custom title bar, so Instance can be null.
    /// </summary>
    public class WindowSystem : MonoBehaviour
    {
        public static WindowSystem Instance { get; private set; }

        /// <summary>Raised with the new state when the window is maximised or restored.</summary>
        public event Action<bool> OnMaximizedChanged;

        /// <summary>True while the pointer is over the window's resize border.</summary>
        public bool IsOnResizeBorder { get; private set; }

        public bool IsMaximized => Screen.fullScreenMode == FullScreenMode.MaximizedWindow;
        public bool IsMinimized { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        public void MaximizeToggle()
        {
            Screen.fullScreenMode = IsMaximized ? FullScreenMode.Windowed : FullScreenMode.MaximizedWindow;
            IsMinimized = false;
            OnMaximizedChanged?.Invoke(IsMaximized);
        }

        public void Minimize()
        {
            IsMinimized = true;
        }

        /// <summary>
        /// Starts moving the window with the pointer. A maximised window is restored first.
        /// </summary>
        public void DragWindow()
        {
            if (IsMaximized)
                MaximizeToggle();
        }

        public void CloseApp()
        {
            Application.Quit();
        }
    }
}
