/*
 * Draws an axis-aligned screen rectangle between the drag start, anchored in geographic
 * coordinates, and the current pointer; on release it either picks the hovered map object for a
 * click or passes the rectangle's corners to SelectionManager.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MapObjects;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.Input.Selection
{
    public class SelectionRectangle : SelectionShape
    {
        private readonly PrimitiveUI.PrimitiveCanvas _border;
        private PrimitiveUI.StrokeStyle _strokeStyle;
        private Vector2d _startPosLatLong;
        private bool _isActive;

        public SelectionRectangle(PrimitiveUI.PrimitiveCanvas selectionBorder)
        {
            _border = selectionBorder;
        }

        public override void StartSelection(Vector2d startPosLatLong)
        {
            _isActive = true;
            // Copies the shared style at start, so a later SetStrokeStyle does not change the
            // stroke of a rectangle already being dragged.
            _strokeStyle = _borderStyle;
            _startPosLatLong = startPosLatLong;
            UpdateSelection(startPosLatLong);
        }

        public override void UpdateSelection(Vector2d latLong)
        {
            // Ignores moves before StartSelection or after EndSelection.
            if (!_isActive)
                return;

            var startPos = GeoToScreenPosition(_startPosLatLong);
            var currentPos = GeoToScreenPosition(latLong);

            var endPos = new Vector2(currentPos.x / Screen.width, currentPos.y / Screen.height);
            var startPosLocal = new Vector2(startPos.x / Screen.width, startPos.y / Screen.height);

            // Five points with the start repeated last draw a closed outline in canvas units,
            // fractions of screen size.
            var rect =  new[]
            {
                startPosLocal,
                new Vector2(endPos.x, startPosLocal.y),
                endPos,
               new Vector2(startPosLocal.x, endPos.y),
                startPosLocal
            };
            _border.Clear();
            _border.DrawPath(rect, _strokeStyle);
        }

        public override void EndSelection(Vector2d endPos)
        {
            UpdateSelection(endPos);
            _isActive = false;
            var startPos = GeoToScreenPosition(_startPosLatLong);

            var end = GeoToScreenPosition(endPos);
            // A click without dragging selects only the top hovered object, or nothing if none is
            // hovered; the outline drawn above is not cleared here.
            if (InputHandler.IsNonDrag)
            {
                var selected = InputHandler.TopHoveredMapObject;
                if (selected != null)
                    SelectionManager.Instance.SelectMapObject(selected);
                return;
            }

            // Min and max make the corners independent of drag direction: start (300,100) and end
            // (100,400) give (100,100) and (300,400).
            var topLeft = Vector2.Min(startPos, end);
            var botRight = Vector2.Max(startPos, end);

            var toLocal = new[]
            {
                new Vector2(topLeft.x, topLeft.y),
                new Vector2(botRight.x, topLeft.y),
                new Vector2(botRight.x, botRight.y),
                new Vector2(topLeft.x, botRight.y)
            };

            SelectionManager.Instance.LassoSelection(toLocal, true);
        }
    }
}
