using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    /// <summary>
    /// A UI rectangle with a radius per corner, filled with the graphic's colour and, when enabled,
    /// edged by a border line.
    /// </summary>
    public class RoundedRect : MaskableGraphic
    {
        /// <summary>
        /// Corner radii in pixels: top left, top right, bottom left, bottom right.
        /// </summary>
        [Serializable]
        public struct BoxRadius
        {
            public float TopLeft;
            public float TopRight;
            public float BottomLeft;
            public float BottomRight;

            /// <summary>The same radius on all four corners.</summary>
            public BoxRadius(float radius) : this(radius, radius, radius, radius)
            {
            }

            /// <summary>A radius per corner.</summary>
            public BoxRadius(float topLeft, float topRight, float bottomLeft, float bottomRight)
            {
                TopLeft = topLeft;
                TopRight = topRight;
                BottomLeft = bottomLeft;
                BottomRight = bottomRight;
            }
        }

        private const int SegmentsPerCorner = 6;

        [SerializeField] private BoxRadius _cornerBoxRadius = new BoxRadius(8);

        /// <summary>Draws the border line when true.</summary>
        public bool enableBorder = true;

        /// <summary>Width of the border line in pixels.</summary>
        public float borderThickness = 1f;

        /// <summary>Colour of the border line.</summary>
        public Color borderColor = Color.clear;

        /// <summary>The corner radii; setting it redraws the shape.</summary>
        public BoxRadius CornerBoxRadius
        {
            get => _cornerBoxRadius;
            set
            {
                _cornerBoxRadius = value;
                SetVerticesDirty();
            }
        }

        /// <summary>The fill colour (the graphic's colour).</summary>
        public Color fillColor
        {
            get => color;
            set => color = value;
        }

        /// <inheritdoc />
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var rect = GetPixelAdjustedRect();
            var outline = Outline(rect, 0f);

            // Fill: a fan from the centre over the outline.
            Color32 fill = color;
            vh.AddVert(rect.center, fill, new Vector2(0.5f, 0.5f));
            for (int i = 0; i < outline.Count; i++)
            {
                vh.AddVert(outline[i], fill, UvOf(rect, outline[i]));
            }
            for (int i = 0; i < outline.Count; i++)
            {
                vh.AddTriangle(0, 1 + i, 1 + (i + 1) % outline.Count);
            }

            if (!enableBorder || borderThickness <= 0 || borderColor.a <= 0)
            {
                return;
            }

            // Border: a ring between the outline and the outline moved inwards.
            Color32 border = borderColor;
            var inner = Outline(rect, borderThickness);
            int start = vh.currentVertCount;
            for (int i = 0; i < outline.Count; i++)
            {
                vh.AddVert(outline[i], border, UvOf(rect, outline[i]));
                vh.AddVert(inner[i], border, UvOf(rect, inner[i]));
            }
            for (int i = 0; i < outline.Count; i++)
            {
                int a = start + 2 * i, b = start + 2 * ((i + 1) % outline.Count);
                vh.AddTriangle(a, b, a + 1);
                vh.AddTriangle(b, b + 1, a + 1);
            }
        }

        private static Vector2 UvOf(Rect rect, Vector2 p) =>
            new Vector2(rect.width > 0 ? (p.x - rect.xMin) / rect.width : 0, rect.height > 0 ? (p.y - rect.yMin) / rect.height : 0);

        /// <summary>
        /// The outline points, counter-clockwise from the bottom left corner, inset by the given
        /// distance; radii are limited to half the shorter side.
        /// </summary>
        private List<Vector2> Outline(Rect rect, float inset)
        {
            var r = new Rect(rect.xMin + inset, rect.yMin + inset, Mathf.Max(0, rect.width - 2 * inset), Mathf.Max(0, rect.height - 2 * inset));
            float max = Mathf.Min(r.width, r.height) / 2f;
            float Clamp(float radius) => Mathf.Clamp(radius - inset, 0, max);

            var points = new List<Vector2>();
            AddCorner(points, new Vector2(r.xMin, r.yMin), Clamp(_cornerBoxRadius.BottomLeft), 180f);
            AddCorner(points, new Vector2(r.xMax, r.yMin), Clamp(_cornerBoxRadius.BottomRight), 270f);
            AddCorner(points, new Vector2(r.xMax, r.yMax), Clamp(_cornerBoxRadius.TopRight), 0f);
            AddCorner(points, new Vector2(r.xMin, r.yMax), Clamp(_cornerBoxRadius.TopLeft), 90f);
            return points;
        }

        private static void AddCorner(List<Vector2> points, Vector2 corner, float radius, float startAngle)
        {
            if (radius <= 0)
            {
                points.Add(corner);
                return;
            }
            // The arc's centre sits radius inside the corner on both axes.
            var centre = corner + new Vector2(startAngle is 0f or 270f ? -radius : radius, startAngle is 0f or 90f ? -radius : radius);
            for (int i = 0; i <= SegmentsPerCorner; i++)
            {
                float angle = (startAngle + 90f * i / SegmentsPerCorner) * Mathf.Deg2Rad;
                points.Add(centre + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius);
            }
        }
    }
}
