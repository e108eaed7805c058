using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels
{
    /// <summary>
    /// Contains the static functionality of querying, creating and manipulating main-panels.
    /// Just a wrapper so that we can do <c>MainPanels.IsOpen{UserPanel}()</c>
    /// instead of something along the lines of <c>UiManager.instance.User.IsOpen</c>.
    /// Simplifies and generalizes the interface between the UI-system and other systems
    /// (GPS-, Recording-, Camera- etc.)
    /// </summary>
    public static class MainPanels
    {
        /// <summary>
        /// Holds at most one panel per exact runtime type. Subclasses do not match a lookup for
        /// their base type.
        /// </summary>
        private static readonly List<UiPanel> Panels = new List<UiPanel>();

        public static bool IsOpen<TUiPanel>() where TUiPanel : UiPanel
        {
            return TryGetPanel<TUiPanel>(out var panel) && panel.IsOpen;
        }

        public static void SetOpen<TUiPanel>(bool open) where TUiPanel : UiPanel
        {
            // Asking for the state the panel is already in does nothing, so closing a panel that
            // does not exist yet never creates it.
            if (IsOpen<TUiPanel>() == open) return;

            if (open)
            {
                OpenPanel<TUiPanel>();
            }
            else
            {
                GetPanel<TUiPanel>().Close();
            }
        }

        public static void OpenPanel<TUiPanel>() where TUiPanel : UiPanel
        {
            if (IsOpen<TUiPanel>()) return;

            var panel = GetPanel<TUiPanel>();

            // Opening detaches the panel to a free-moving parent before forcing it open.
            panel.SetFreeMovingParent();
            panel.SetForcedOpen(true);
        }

        public static bool TryGetPanel<TUiPanel>(out TUiPanel panel) where TUiPanel : UiPanel
        {
            // Destroyed panels compare equal to null and are skipped, so after a panel is
            // destroyed GetPanel builds a new one.
            panel = Panels.FirstOrDefault(p => p != null && typeof(TUiPanel) == p.GetType()) as TUiPanel;
            return panel != null;
        }

        public static TUiPanel GetPanel<TUiPanel>() where TUiPanel : UiPanel
        {
            if (!TryGetPanel<TUiPanel>(out var panel))
            {
                // The panel is created on first use on a new GameObject, and InitPanel must return
                // the panel itself for the cast to work.
                panel = new GameObject().AddComponent<TUiPanel>().InitPanel() as TUiPanel;
                panel.name = panel.PanelName;
                Panels.Add(panel);
                Panels.TrimExcess();
            }

            return panel;
        }

        public static void TryClosePanel<TUiPanel>() where TUiPanel : UiPanel
        {
            if (TryGetPanel<TUiPanel>(out var panel))
            {
                panel.Close();
            }
        }
    }
}
