/*
 * Lists the points of an AbstractGeoPointObject as a table with fixed-height rows, one
 * GeoPositionInput per GeoPoint. It stays subscribed to the current object's
 * OnPointsCollectionChanged and rebuilds the rows on every change. Delete buttons on the rows are
 * enabled only while the point count is above three.
 */
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.PolygonEditView {
    public class GeoPointsLayout : AbstractTableViewLayout<GeoPoint, GeoPositionInput> {
        internal const float CellHeight = 24;

        private AbstractGeoPointObject _geoPoints;

        /// <summary>
        /// The handler is moved from the previous object to the new one, so only the current
        /// collection triggers redraws. Passing null detaches the view and leaves the rows as they
        /// are. The method returns this for chaining.
        /// </summary>
        public GeoPointsLayout Init(AbstractGeoPointObject geoPoints) {
            RedrawList();
            if (_geoPoints != null) {
                _geoPoints.OnPointsCollectionChanged -= RedrawList;
            }

            _geoPoints = geoPoints;
            if (geoPoints != null) {
                geoPoints.OnPointsCollectionChanged += RedrawList;
                RedrawList();
            }

            return this;
        }

        public void SetTheme(IUiStyle style) {
            StyleTableView(style);
        }

        /// <summary>
        /// With four points the delete buttons are enabled; with three they are disabled. The
        /// parent layout is then marked for rebuild so that it resizes to the new number of rows.
        /// </summary>
        private void RedrawList() {
            if (_geoPoints == null) {
                return;
            }

            SetLayout(_geoPoints.Points.ToList());
            SetDeleteButtonState(_geoPoints.Points.ToList().Count > 3);

            LayoutRebuilder.MarkLayoutForRebuild(RectTr.parent.RectTr());
        }

        public void SetDeleteButtonState(bool state) {
            if (CurrentUiItems == null) {
                return;
            }
            
            foreach (var input in CurrentUiItems) {
                input.SetCanDelete(state);
            }
        }

        /// <summary>
        /// Every row has the same height of 24 units, whatever its index.
        /// </summary>
        protected override float GetRowHeight(int index) {
            return CellHeight;
        }
    }
}
