/*
 * Wraps a LineRenderer whose width is driven through a LineRendererScaler; both are added on first
 * access if missing. Init sets the width, local-space coordinates and looping, and SetPoints
 * records a centre point and thins the input before handing it to the renderer.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
	[RequireComponent(typeof(LineRenderer))]
	public class LineObject : MapObjectVisualizerPart, IVisualizerObject
	{
		public static readonly FloatRange WidthRange = new FloatRange(1, 6);

		public Vector3 CenterPoint { get; private set; }

		private LineRenderer _lineRenderer;
		private LineRendererScaler _scaler;

		private LineRenderer LineRenderer => _lineRenderer ??= gameObject.EnsureComponent<LineRenderer>();
		private LineRendererScaler Scaler => _scaler ??= gameObject.EnsureComponent<LineRendererScaler>();
		public float Width
		{
			get => Scaler.LineWidth;
			set => Scaler.LineWidth = value;
		}

		public LineObject Init(float lineWidth, bool loopLine)
		{
			Scaler.LineWidth = lineWidth;
			LineRenderer lineRenderer = LineRenderer;
			if (lineRenderer != null)
			{
				lineRenderer.useWorldSpace = false;
				lineRenderer.loop = loopLine;
			}
			else
				Debug.LogWarning($"Failed to get LineRenderer component on LineObject {name}");
			return this;
		}

		public void SetPoints(IEnumerable<Vector2> points)
		{
			SetPoints(points.ToArray());
		}

		public void SetPoints(Vector2[] points)
		{
			// Computed from the unfiltered input, so it is updated even when the renderer update
			// below is skipped.
			CenterPoint = GeoConversions.GetMidpointPosition(points);

			// A point is dropped when it lies closer than 0.005 to the last kept point, not to the
			// previous input point: for (0,0), (0.003,0), (0.006,0) the middle point is skipped
			// and the third is kept, since it is 0.006 from (0,0).
			float minPointDist = 0.005f;
			List<Vector2> cleanedPoints = new List<Vector2>();

			Vector2? lastPoint = null;
			foreach (Vector2 point in points)
			{
				if (lastPoint == null || Vector2.Distance(lastPoint.Value, point) >= minPointDist)
				{
					cleanedPoints.Add(new Vector2(point.x, point.y));
					lastPoint = point;
				}
			}

			// With fewer than two remaining points, the renderer keeps its previous points.
			if (cleanedPoints.Count < 2)
				return;

			LineRenderer.SetPoints(cleanedPoints.ToArray());
		}

		public void SetTextureMode(LineTextureMode mode)
		{
			if (LineRenderer != null)
                LineRenderer.textureMode = mode;
		}
	}
}
