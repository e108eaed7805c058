/*
 * Draws one of three overlays, in canvas ratios, on a canvas over the minimap image: a framed area
 * with crosshair arms, a single position crosshair, or a set of dots. Each Update method sets
 * CurrentType, clears the canvas, redraws, stores CenterRatio and then raises OnRedraw. Init must
 * run before any Update call, because it builds the stroke style that all drawing reads.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using PrimitiveUI;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.Minimap
{
    public class MinimapUi : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Image _renderTextureTarget;
        [SerializeField] private PrimitiveCanvas _crosshairCanvas;

        /// <summary>
        /// Raised at the end of every Update method, after CenterRatio has been stored.
        /// </summary>
        public Action OnRedraw;

        private StrokeStyle _crosshairStyle;
        private Color _crosshairHoveredColor;

        public UnityEngine.UI.Image RenderTextureTarget => _renderTextureTarget;

        /// <summary>
        /// Set first in each Update method, so its watchers see the new mode before the canvas is
        /// redrawn.
        /// </summary>
        public SWatchable<RenderType> CurrentType = new SWatchable<RenderType>();

        public Vector2 CenterRatio { get; private set; } = new Vector2();

        public enum RenderType
        {
            Area,
            Position,
            Points
        }

        public MinimapUi Init()
        {
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _crosshairStyle = new StrokeStyle(
                style.UiActivePrimary,
                0.5f,
                StrokeScaleMode.Absolute
            );

            _crosshairHoveredColor = style.IconColor;
        }

        public void UpdateArea(Vector2 centerRatio, Vector2 topLeftRatio, Vector2 bottomRightRatio)
        {
            CurrentType.Value = RenderType.Area;
            _crosshairCanvas.Clear();

            // Width and height are plain differences: top-left (0.2, 0.3) and bottom-right (0.6,
            // 0.7) give a 0.4 by 0.4 fill, which the closed five-point path then outlines.
            _crosshairCanvas.DrawRectangle(
                topLeftRatio.x,
                topLeftRatio.y,
                bottomRightRatio.x - topLeftRatio.x,
                bottomRightRatio.y - topLeftRatio.y,
                _crosshairStyle.color.Alpha(0.36f)
            );

            _crosshairCanvas.DrawPath(new[]
            {
                topLeftRatio,
                new Vector2(bottomRightRatio.x, topLeftRatio.y),
                bottomRightRatio,
                new Vector2(topLeftRatio.x, bottomRightRatio.y),
                topLeftRatio
            }, _crosshairStyle);

            // Four arms run along the center lines from the canvas edges to the frame, so the
            // inside of the frame stays clear. The vertical arms use Max and Min of the two y
            // values, so they stop at the frame whichever corner has the larger y.
            _crosshairCanvas.DrawPath(new Vector2[] { new Vector2(1, centerRatio.y), new Vector2(bottomRightRatio.x, centerRatio.y) }, _crosshairStyle);
            _crosshairCanvas.DrawPath(new Vector2[] { new Vector2(0, centerRatio.y), new Vector2(topLeftRatio.x, centerRatio.y) }, _crosshairStyle);
            _crosshairCanvas.DrawPath(new Vector2[] { new Vector2(centerRatio.x, 1), new Vector2(centerRatio.x, Mathf.Max(topLeftRatio.y, bottomRightRatio.y)) }, _crosshairStyle);
            _crosshairCanvas.DrawPath(new Vector2[] { new Vector2(centerRatio.x, 0), new Vector2(centerRatio.x, Mathf.Min(topLeftRatio.y, bottomRightRatio.y)) }, _crosshairStyle);

            CenterRatio = centerRatio;

            OnRedraw?.Invoke();
        }

        public void UpdatePosition(Vector2 centerRatio)
        {
            CurrentType.Value = RenderType.Position;
            _crosshairCanvas.Clear();

            _crosshairCanvas.DrawCircle(centerRatio, 0.02f, _crosshairStyle.color);

            // Unlike area mode, both lines span the full 0 to 1 range and cross through the dot.
            _crosshairCanvas.DrawPath(new Vector2[] { new Vector2(0, centerRatio.y), new Vector2(1, centerRatio.y) }, _crosshairStyle);
            _crosshairCanvas.DrawPath(new Vector2[] { new Vector2(centerRatio.x, 0), new Vector2(centerRatio.x, 1) }, _crosshairStyle);

            CenterRatio = centerRatio;

            OnRedraw?.Invoke();
        }

        public void UpdateMultiplePoints(List<Vector2> centerRatios, int hoveredIndex)
        {
            CurrentType.Value = RenderType.Points;
            _crosshairCanvas.Clear();

            for (var i = 0; i < centerRatios.Count; i++)
            {
                Vector2 centerRatio = centerRatios[i];
                // A hoveredIndex that matches no index, such as -1, leaves every dot in the stroke
                // color.
                Color color = i == hoveredIndex ? _crosshairHoveredColor : _crosshairStyle.color;
                _crosshairCanvas.DrawCircle(centerRatio, 0.02f, color);
            }

            // There is no single center here, so CenterRatio becomes (-1, -1), outside the 0 to 1
            // span the other modes draw across.
            CenterRatio = Vector2.one * -1;

            OnRedraw?.Invoke();
        }
    }
}
