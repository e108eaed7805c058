/*
 * Shows or hides the polygon edit UI. SetToEdit forwards the polygon, or null, to the taskbar and
 * activates this object only for a non-null polygon, applying the current theme at that point.
 * SetTheme is ignored until the first non-null SetToEdit; after that it styles the taskbar and the
 * vertex edit indicator. ExitView is SetToEdit(null).
 */
using UnityEngine;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.PolygonEditView
{
    public class PolygonEditViewUi : MonoBehaviour
    {
        [SerializeField]
        private PolygonEditViewTaskbar _taskbar = null;
        [SerializeField]
        private ToolEditIndicator _vertexEditIndicator;
        public ToolEditIndicator VertexEditIndicator => _vertexEditIndicator;
        private bool _isInited = false;

        public void SetTheme(IUiStyle style)
        {
            if (!_isInited)
                return;
            _taskbar.SetTheme(style);
            _vertexEditIndicator.SetTheme(style);
        }

        public void SetToEdit(PolygonToolObject polygon)
        {
            // The taskbar is called before deactivation, so with null it still detaches from the
            // previous polygon.
            _taskbar.SetEditMode(polygon);
            var active = polygon != null;
            gameObject.SetActive(active);
            if (!active)
                return;
            // Stays true after exit, so later SetTheme calls still restyle the hidden UI.
            _isInited = true;
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void ExitView()
        {
            SetToEdit(null);
        }
    }
}
