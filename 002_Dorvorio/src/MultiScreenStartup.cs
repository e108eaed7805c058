/*
 * At start, shows how many displays are connected, activates the second display when one exists,
 * and leaves fullscreen mode.
 */
using TMPro;
using UnityEngine;

namespace Dorvorio
{
    public class MultiScreenStartup : MonoBehaviour
    {
        public TMP_Text _displayText;

        void Start()
        {
            _displayText.text = "displays connected: " + Display.displays.Length;
            if (Display.displays.Length > 1)
                Display.displays[1].Activate();

            Screen.fullScreen = false;
        }
    }
}
