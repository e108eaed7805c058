// Stand-in for PrimitiveUI (vector drawing on a UI canvas), written from this project's calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PrimitiveUI
{
    /// <summary>Whether a stroke's thickness is in pixels (Absolute) or relative to the canvas size.</summary>
    public enum StrokeScaleMode
    {
        Absolute,
        Relative
    }

    /// <summary>Colour, thickness and scale mode of a stroke.</summary>
    public class StrokeStyle
    {
        /// <summary>Stroke colour.</summary>
        public Color color;

        /// <summary>Stroke thickness.</summary>
        public float thickness;

        /// <summary>How the thickness scales.</summary>
        public StrokeScaleMode scaleMode;

        /// <summary>Creates a stroke style.</summary>
        public StrokeStyle(Color color, float scale, StrokeScaleMode scaleMode)
        {
            this.color = color;
            thickness = scale;
            this.scaleMode = scaleMode;
        }
    }

    /// <summary>Outlines of predefined symbols, in a unit box centred on the origin.</summary>
    public static class Shapes
    {
        /// <summary>A casing shoe: a right-angled triangle pointing right.</summary>
        public static readonly Vector2[] CasingShoeRight =
        {
            new Vector2(-0.5f, 0.5f),
            new Vector2(0.5f, -0.5f),
            new Vector2(-0.5f, -0.5f)
        };
    }

    /// <summary>The kind of a recorded drawing.</summary>
    public enum PrimitiveKind
    {
        Line, Path, Polygon, Rectangle, Square, Circle, Shape
    }

    /// <summary>One drawing on a PrimitiveCanvas, kept as data: its points in 0 to 1 canvas coordinates, fill and stroke.</summary>
    public class Primitive
    {
        /// <summary>What was drawn.</summary>
        public PrimitiveKind kind;

        /// <summary>Outline points (normalised canvas coordinates).</summary>
        public Vector2[] points;

        /// <summary>Whether the outline is closed.</summary>
        public bool closed;

        /// <summary>Fill colour, if filled.</summary>
        public Color? fillColor;

        /// <summary>Stroke (a copy of the style at draw time), if stroked.</summary>
        public StrokeStyle stroke;
    }

    /// <summary>
    /// A UI graphic on which lines, paths and shapes are drawn in coordinates from 0 to 1 across
    /// its rect. The drawings are kept as data until Clear; nothing is rendered.
    /// </summary>
    public class PrimitiveCanvas : MaskableGraphic
    {
        private readonly List<Primitive> _primitives = new List<Primitive>();

        /// <summary>What has been drawn since the last Clear.</summary>
        public IReadOnlyList<Primitive> primitives => _primitives;

        /// <summary>Removes all drawings.</summary>
        public void Clear()
        {
            _primitives.Clear();
            SetVerticesDirty();
        }

        /// <summary>Draws a line.</summary>
        public void DrawLine(Vector2 from, Vector2 to, StrokeStyle style)
        {
            Add(PrimitiveKind.Line, new[] { from, to }, false, null, style);
        }

        /// <summary>Draws a path through the points, optionally closed.</summary>
        public void DrawPath(IEnumerable<Vector2> points, StrokeStyle style, bool closed = false)
        {
            Add(PrimitiveKind.Path, points.ToArray(), closed, null, style);
        }

        /// <summary>Draws the outline of a polygon.</summary>
        public void DrawPolygon(IEnumerable<Vector2> points, StrokeStyle style)
        {
            Add(PrimitiveKind.Polygon, points.ToArray(), true, null, style);
        }

        /// <summary>Draws a filled polygon with an optional outline.</summary>
        public void DrawPolygon(IEnumerable<Vector2> points, Color fillColor, StrokeStyle style = null)
        {
            Add(PrimitiveKind.Polygon, points.ToArray(), true, fillColor, style);
        }

        /// <summary>Draws a filled rectangle from (x, y) with the given width and height, with an optional outline.</summary>
        public void DrawRectangle(float x, float y, float width, float height, Color fillColor, StrokeStyle style = null)
        {
            var points = new[]
            {
                new Vector2(x, y), new Vector2(x + width, y),
                new Vector2(x + width, y + height), new Vector2(x, y + height)
            };
            Add(PrimitiveKind.Rectangle, points, true, fillColor, style);
        }

        /// <summary>Draws a filled square of the given size (pixels) around a point, rotated by rotation degrees.</summary>
        public void DrawSquare(Vector2 position, float size, float rotation, Color fillColor, StrokeStyle style = null)
        {
            var unit = new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
            Add(PrimitiveKind.Square, Place(unit, position, size, rotation), true, fillColor, style);
        }

        /// <summary>Draws a filled circle; the radius is relative to the canvas width.</summary>
        public void DrawCircle(Vector2 center, float radius, Color fillColor, StrokeStyle style = null)
        {
            const int segments = 24;
            var points = new Vector2[segments];
            float aspect = CanvasSize.y > 0 ? CanvasSize.x / CanvasSize.y : 1f;
            for (int i = 0; i < segments; i++)
            {
                float angle = i * Mathf.PI * 2f / segments;
                points[i] = center + new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius * aspect);
            }
            Add(PrimitiveKind.Circle, points, true, fillColor, style);
        }

        /// <summary>Draws a predefined symbol (see Shapes) of the given size (pixels) at a point, filled.</summary>
        public void DrawShape(Vector2[] shape, Vector2 position, float size, Color fillColor)
        {
            Add(PrimitiveKind.Shape, Place(shape, position, size, 0f), true, fillColor, null);
        }

        private Vector2 CanvasSize => rectTransform != null ? rectTransform.rect.size : Vector2.zero;

        private Vector2[] Place(Vector2[] unitShape, Vector2 position, float sizePixels, float rotation)
        {
            var canvas = CanvasSize;
            float sx = canvas.x > 0 ? sizePixels / canvas.x : 0f;
            float sy = canvas.y > 0 ? sizePixels / canvas.y : 0f;
            float rad = rotation * Mathf.Deg2Rad;
            float cos = Mathf.Cos(rad);
            float sin = Mathf.Sin(rad);
            var result = new Vector2[unitShape.Length];
            for (int i = 0; i < unitShape.Length; i++)
            {
                var p = unitShape[i];
                var r = new Vector2(p.x * cos - p.y * sin, p.x * sin + p.y * cos);
                result[i] = position + new Vector2(r.x * sx, r.y * sy);
            }
            return result;
        }

        private void Add(PrimitiveKind kind, Vector2[] points, bool closed, Color? fill, StrokeStyle style)
        {
            _primitives.Add(new Primitive
            {
                kind = kind,
                points = points,
                closed = closed,
                fillColor = fill,
                stroke = style == null ? null : new StrokeStyle(style.color, style.thickness, style.scaleMode)
            });
            SetVerticesDirty();
        }
    }
}
