/*
 * Draws a freehand lasso while the user drags, storing geographic points so the outline stays on
 * the same map spots, then closes the loop and hands its screen-pixel polygon to SelectionManager.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.Input.Selection
{
    public class SelectionLasso : SelectionShape
    {
        private readonly PrimitiveUI.PrimitiveCanvas _border;
        /// <summary>
        /// Null until StartSelection runs, so StartSelection must come before UpdateSelection or
        /// EndSelection.
        /// </summary>
        private List<Vector2d> _points;
        private readonly List<Vector2> _renderPtsCache = new List<Vector2>();

        public SelectionLasso(PrimitiveUI.PrimitiveCanvas selectionBorder)
        {
            _border = selectionBorder;
        }

        public override void StartSelection(Vector2d startPosLatLong)
        {
            _points = new List<Vector2d> { startPosLatLong };
        }

        public override void UpdateSelection(Vector2d latLong)
        {
            var startPos = GeoToScreenPosition(_points.Last());
            var currentPos = GeoToScreenPosition(latLong);
            // Compared in screen pixels: a move from (100,100) to (103,104) is exactly 5 and is
            // dropped, since the test needs more than 5.
            var distance = Vector2.Distance(startPos, currentPos);
            // Skip points too close to the previous one
            if (distance > 5)
            {
                _points.Add(latLong);
            }

            if (_points.Count < 2)
                return;

            _renderPtsCache.Clear();
            foreach (Vector2d latLon in _points)
            {
                var position = GeoToScreenPosition(latLon);
                // Divided by screen size for the canvas: on a 1920x1080 screen, (960,540) becomes
                // (0.5,0.5).
                _renderPtsCache.Add(new Vector2(position.x / Screen.width, position.y / Screen.height));
            }

            _border.Clear();
            _border.DrawPath(_renderPtsCache.ToArray(), _borderStyle);
        }

        public override void EndSelection(Vector2d endPosLatLong)
        {
            _points.Add(endPosLatLong);
            // Repeating the first point closes the polygon; the following UpdateSelection adds
            // nothing, since its point lies zero pixels from the last, but redraws the closed
            // outline.
            _points.Add(_points.First());
            UpdateSelection(_points.First());

            _renderPtsCache.Clear();
            foreach (var latLon in _points)
            {
                var position = GeoToScreenPosition(latLon);
                _renderPtsCache.Add(position);
            }
            SelectionManager.Instance.LassoSelection(_renderPtsCache.ToArray(), true);
        }
    }
}
