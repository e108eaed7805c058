using Dorvorio.Core.Utils;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    /// <summary>
    /// Placing tooltips and popups beside a target, with an arrow pointing at it.
    /// </summary>
    public static class TooltipExtensions
    {
        /// <summary>The theme's arrow sprite.</summary>
        public static Sprite ArrowSprite => ApplicationSettings.Theme.UiStyle.UiElements.TooltipArrow;

        /// <summary>Size of the arrow, in canvas units.</summary>
        public static Vector2 ArrowSize => new Vector2(16f, 8f);

        /// <summary>Gap between the target and the placed rect, in canvas units.</summary>
        public static float StandardSpacing => 10f;

        /// <summary>
        /// The middle of the side of the bounds, moved out by the spacing; None gives the center.
        /// </summary>
        public static Vector2 GetAlignmentPosition(this Alignment alignment, RectBounds bounds, float spacing)
        {
            var center = bounds.Center;
            switch (alignment)
            {
                case Alignment.Left: return new Vector2(bounds.Left - spacing, center.y);
                case Alignment.Right: return new Vector2(bounds.Right + spacing, center.y);
                case Alignment.Top: return new Vector2(center.x, bounds.Top + spacing);
                case Alignment.Bottom: return new Vector2(center.x, bounds.Bottom - spacing);
                default: return center;
            }
        }

        /// <summary>
        /// Places the rect on the side of the target, its near edge at the spacing, and points the
        /// settings' arrow at the target.
        /// </summary>
        public static void PlaceOnSide(this RectTransform rectTr, RectTransform target, Alignment alignment, PlaceOnSideSettings settings)
        {
            rectTr.PlaceOnSide(target.GetRectBounds(), alignment, settings);
        }

        /// <summary>
        /// Places the rect on the side of the bounds, its near edge at the spacing, and points the
        /// settings' arrow at the bounds' center.
        /// </summary>
        public static void PlaceOnSide(this RectTransform rectTr, RectBounds bounds, Alignment alignment, PlaceOnSideSettings settings)
        {
            rectTr.SetPointerAlignment(alignment, settings.Arrow);
            rectTr.position = alignment.GetAlignmentPosition(bounds, settings.Spacing);
            if (settings.Arrow)
                PositionArrow(settings.Arrow, alignment, bounds.Center);
        }

        /// <summary>
        /// Sets the pivot to the edge facing a target on the far side of the alignment, and puts
        /// the arrow (if any) on that edge pointing at the target.
        /// </summary>
        public static void SetPointerAlignment(this RectTransform rectTr, Alignment alignment, RectTransform arrow)
        {
            var edge = EdgePoint(alignment.Opposite());
            rectTr.pivot = edge;
            if (!arrow) return;
            arrow.anchorMin = edge;
            arrow.anchorMax = edge;
            arrow.pivot = new Vector2(0.5f, 0f);
            arrow.anchoredPosition = Vector2.zero;
            arrow.localRotation = Quaternion.Euler(0, 0, ArrowAngle(alignment.Opposite()));
        }

        /// <summary>
        /// Puts the arrow on the edge of its parent that faces the target and slides it along that
        /// edge to line up with the target's center.
        /// </summary>
        public static void PositionArrow(RectTransform arrow, Alignment alignment, Vector2 targetCenter)
        {
            if (!arrow) return;
            var edge = EdgePoint(alignment.Opposite());
            arrow.anchorMin = edge;
            arrow.anchorMax = edge;
            arrow.pivot = new Vector2(0.5f, 0f);
            arrow.anchoredPosition = Vector2.zero;
            arrow.localRotation = Quaternion.Euler(0, 0, ArrowAngle(alignment.Opposite()));

            var position = arrow.position;
            if (alignment.GetAxis() == AlignmentAxis.Horizontal)
                position.y = targetCenter.y;
            else
                position.x = targetCenter.x;
            arrow.position = position;
        }

        // Normalised point in the middle of a side; None gives the center.
        private static Vector2 EdgePoint(Alignment side)
        {
            switch (side)
            {
                case Alignment.Left: return new Vector2(0f, 0.5f);
                case Alignment.Right: return new Vector2(1f, 0.5f);
                case Alignment.Top: return new Vector2(0.5f, 1f);
                case Alignment.Bottom: return new Vector2(0.5f, 0f);
                default: return new Vector2(0.5f, 0.5f);
            }
        }

        // Rotation of the arrow sprite (drawn pointing up) so it points out of the side.
        private static float ArrowAngle(Alignment side)
        {
            switch (side)
            {
                case Alignment.Left: return 90f;
                case Alignment.Right: return -90f;
                case Alignment.Bottom: return 180f;
                default: return 0f;
            }
        }
    }
}
