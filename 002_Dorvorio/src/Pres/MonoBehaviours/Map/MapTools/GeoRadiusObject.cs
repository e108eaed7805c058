/*
 * Draws a circle on the map around a geographic centre with a given radius, both held in watchable
 * values whose changes trigger a redraw. InitBase creates the LineRenderer once and wires the
 * events and theme. Hover and edit flags combine into a highlight that tweens the line to double
 * width and switches it to the active colour. Dirty defers a redraw to the next frame.
 */
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    public class GeoRadiusObject : MonoBehaviour
    {
        public readonly SWatchable<Vector2d> Position = new SWatchable<Vector2d>();
        public readonly DoubleWatchable Radius = new DoubleWatchable();
        /// <summary>
        /// Its Value is the line's base width before highlighting.
        /// </summary>
        readonly BaseOrthoScale _orthoScaler = new BaseOrthoScale(.0075f);
        private LineRenderer _line;

        private float BaseScale => _orthoScaler.Value;

        private Color _lineColor;
        private Color _highlightedColor;
            
        private bool _isHovered, _isEditing;
        private readonly BoolWatchable _isHighlighted = new BoolWatchable();
        private Tween _widthTween;

        public GeoRadiusObject InitBase()
        {
            // Makes InitBase idempotent; later calls return without adding a second LineRenderer.
            if (_line != null) {
                return this;
            }
            _line = AppManagers.ToolsManager.InitLineRenderer(
                gameObject.AddComponent<LineRenderer>(),
                null,
                AppManagers.LineRendererMaterialType.Solid);

            ClearEvents();
            _isHighlighted.OnChanged += SetHighlighted;
            SetHighlighted(false);
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _lineColor = style.IconColor;
            _highlightedColor = style.UiActivePrimary;
            SetHighlighted(_isHighlighted.Value);
        }
        
        public void Dirty()
        {
            // Scheduled under this object's instance id, so the redraw runs on the next frame
            // rather than immediately.
            InputHandler.Instance.CallNextFrameId(gameObject.GetInstanceID().ToString(), Redraw);
        }

        private void Redraw()
        {
            _line.DrawGeoCircle(Position, Radius);
        }

        private void RefreshIsHighlighted()
        {
            // Highlighted if either hovered or editing.
            _isHighlighted.Value = _isHovered || _isEditing;
        }
        
        public void SetHovered(bool hovered)
        {
            // Skips the update when the hover state is unchanged.
            if (_isHovered == hovered)
            {
                return;
            }

            _isHovered = hovered;
            RefreshIsHighlighted();
        }

        public void SetIsEditing(bool isEditing)
        {
            _isEditing = isEditing;
            RefreshIsHighlighted();
        }

        private void SetHighlighted(bool highlight)
        {
            // Guards calls made before InitBase has created the line.
            if (_line == null)
            {
                return;
            }

            var endWidth = GetLineWidth();
            // Kills the previous width tween so two tweens do not drive widthMultiplier at once.
            _widthTween?.Kill();
            _widthTween = DOTween.To(() => _line.widthMultiplier, 
                w => _line.widthMultiplier = w, endWidth, .2f);

            _line.SetColor(highlight ? _highlightedColor : _lineColor);
        }

        public void UpdateOrthoScale()
        {
            // Applies the width instantly, without tweening.
            _line.widthMultiplier = GetLineWidth();
        }

        private float GetLineWidth()
        {
            // If the scale Value is 0.01, the width is 0.01 normally and 0.02 when highlighted.
            return BaseScale * (_isHighlighted.Value ? 2f : 1);
        }

        public void ClearEvents()
        {
            // Drops every listener, including any added elsewhere, then re-adds only Redraw.
            Position.RemoveAllListeners();
            Radius.RemoveAllListeners();
            Position.OnValueChanged += Redraw;
            Radius.OnValueChanged += Redraw;
        }

        public void Clear()
        {
            // Resets the events and both flags, so the line returns to its unhighlighted look.
            ClearEvents();
            _isHovered = false;
            _isEditing = false;
            RefreshIsHighlighted();
        }
    }
}
