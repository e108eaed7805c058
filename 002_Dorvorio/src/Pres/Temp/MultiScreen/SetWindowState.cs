namespace Dorvorio.Pres.Temp.MultiScreen
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using UnityEngine;

    /// <summary>
    /// Hides and shows the extra window Unity opens for a second display, using Win32 calls. It
    /// only works in Windows player builds.
    /// </summary>
    public class SetWindowState : MonoBehaviour
    {
        private static int hWnd;
        /// <summary>
        /// SW_SHOW holds 3, which equals ShowStates.Maximized, so Show brings the window back
        /// maximized.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 3;

        public enum ShowStates : int
        {
            Hide = 0,
            Normal = 1,
            Minimized = 2,
            Maximized = 3,
            ShowNoActivateRecentPosition = 4,
            Show = 5,
            MinimizeActivateNext = 6,
            MinimizeNoActivate = 7,
            ShowNoActivate = 8,
            Restore = 9,
            ShowDefault = 10,
            ForceMinimize = 11
        }

        [DllImport("User32", EntryPoint = "ShowWindowAsync")]
        private static extern int ShowWindowAsync(int hwnd, int nCmdShow);

        [DllImport("user32.dll", EntryPoint = "FindWindowEx", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        public static void Hide()
        {
            // Finds the window by its title alone. If no window has that title the handle is 0 and
            // hiding does nothing. ToInt32 throws on 64-bit if the handle value does not fit in an
            // int.
            hWnd = FindWindow(null, "Unity Secondary Display").ToInt32();
            ShowWindowAsync(hWnd, SW_HIDE);
        }

        public static void Show()
        {
            // Show only works after a Hide that found a window. Clearing the handle afterwards
            // makes a second Show do nothing.
            if (hWnd != 0)
            {
                ShowWindowAsync(hWnd, SW_SHOW);
                hWnd = 0;
            }
        }

        /// <summary>
        /// Lists child windows by passing each found handle back in as the start of the next
        /// search. It stops at maxCount, so maxCount 0 returns an empty list.
        /// </summary>
        private static List<IntPtr> GetAllChildrenWindowHandles(IntPtr hParent, int maxCount)
        {
            List<IntPtr> ret = new List<IntPtr>(); // Array container (List type)
            int ct = 0; // A counter to avoid infinity-loop
            IntPtr prevChild = IntPtr.Zero; // Start from zero
            IntPtr currChild = IntPtr.Zero;
            while (true && ct < maxCount) // Loop until (1) there're no more children or (2) reaches maxCount
            {
                currChild = FindWindowEx(hParent, prevChild, null, null); // Get the next handle
                if (currChild == IntPtr.Zero) break; // If got a NULL hWnd, it means previously that was the last Child Window
                ret.Add(currChild); // Add the Child Window handle to the array
                prevChild = currChild; // Assign current Child to Previous Child Window
                ++ct;
            }
            return ret; // Return the array
        }
    }
}
