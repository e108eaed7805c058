/*
 * Draws a connector line from a UI panel to the map object it describes, on a primitive canvas
 * inside one container shared by all trails behind the main UI. The class is not a MonoBehaviour,
 * so its owner must call Update each frame. Update recomputes a four-point path from the panel's
 * side to the object's screen position, rounds its two corners with arcs and redraws it.
 * SetActive, SetActiveInView and Destroy decide whether it draws, and once the panel is gone or
 * destroying, the next Update destroys the trail.
 */
using System.Collections.Generic;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using PrimitiveUI;
using Sirenix.Utilities;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels
{
public class PanelTrail
	{
		private readonly PrimitiveCanvas _pathCanvas;
		private readonly UiPanel _uiPanel;
		private readonly MapObject _targetMapObject;

		private Color _trailColor;

		/// <summary>
		/// These are shared by every trail. The container canvas is created on first use and again
		/// after it has been destroyed.
		/// </summary>
		private static Camera _camera;
		private static RectTransform _parent;

		private static Camera Camera => _camera ?? (_camera = CameraManager.Instance.MapCamera.Camera);
		private static RectTransform Parent
		{
			get
			{
				if (!_parent)
				{
					_parent = AppManagers.UiManager.Instance.Canvases.MainCanvas.UiBehind.AddChildCanvas("InfoPanel trails");
					_parent.SetAsFirstSibling();
				}
				return _parent;
			}
		}

		private static float LineWidth => 1;
		private static float PanelMargin => 40;

		private bool _showInCurrentView = true;
		private bool _active;
		/// <summary>Last state asked for through SetActive, before the current view may override it.</summary>
		private bool _requestedActive = true;
		private bool _isDestroyed;

		private bool SetForDestroy => _isDestroyed || _uiPanel == null || _uiPanel.IsDestroying;

		public PanelTrail(string name, MapObject mapObject, UiPanel uiPanel)
		{
			_pathCanvas = MakePathCanvas(name, Parent);
			_uiPanel = uiPanel;
			_targetMapObject = mapObject;
			
			_active = true;
			Parent.gameObject.SetActive(true);
			
			SetTheme(ApplicationSettings.Theme.UiStyle);
		}
		
		public void SetTheme(IUiStyle style)
		{
			// Only stores the colour; it appears on the next Update that draws.
			_trailColor = style.UiActivePrimary;
		}

		private static PrimitiveCanvas MakePathCanvas(string name, RectTransform parent)
		{
			var canvas = UiSetupProvider.CreatePrimitiveCanvas(name, parent);
			canvas.rectTransform.Stretch().SetAsLastSibling();
			return canvas;
		}
		
		private readonly List<Vector2> _basePoints = new List<Vector2>(4);
		private readonly List<Vector2> _pointsCache = new List<Vector2>();
		
		public void Update()
		{
			if (!_active)
				return;
			
			if (SetForDestroy)
			{
				Destroy();
				return;
			}
			
			var boundsRect = _uiPanel.RectTr.GetRectBoundsCanvasScaled();
			var boundsLeftCenter = boundsRect.LeftBottom.Center(boundsRect.LeftTop);
			var boundsCenter = new Vector2(boundsLeftCenter.x + _uiPanel.RectTr.rect.size.x / 2, boundsLeftCenter.y);
			// This is the panel rectangle grown by 40 in width and 80 in height, so 20 beyond each
			// side and 40 beyond the top and bottom. If the target falls inside it, nothing is
			// drawn.
			var panelScreenBounds = new Bounds(boundsCenter, (_uiPanel.RectTr.rect.size + new Vector2(PanelMargin, PanelMargin * 2)));

			_basePoints.SetLength(4);
			_basePoints[0] = Vector2.zero;
			_basePoints[1] = Vector2.zero;
			_basePoints[2] = Vector2.zero;
			_basePoints[3] = Vector2.zero;
			
			var targetMapObjectWorldPos = _targetMapObject.BoundingBox.CenterWorld;
			var targetMapObjectScreenPos = (Vector2)Camera.WorldToScreenPoint(targetMapObjectWorldPos);
			targetMapObjectScreenPos.y -= 12.0f; //a bit tweaked by hand

			var targetMapObjectCanvasScaledScreenPos = targetMapObjectScreenPos / MainCanvas.CanvasScale;
			
			if (panelScreenBounds.Contains(targetMapObjectCanvasScaledScreenPos))
			{
				_pathCanvas.Clear();
				return;
			}
			
			var panelRect = _uiPanel.RectTr.GetRectBoundsCanvasScaled();
			var panelCenterPosLeft = panelRect.LeftBottom.Center(panelRect.LeftTop);

			var rectSize = _uiPanel.RectTr.rect.size;
			var pivot = Vector2.zero;

			var resolutionVec = new Vector2(Screen.width, Screen.height);


			// pivot is zero, so the path starts at the panel's left-edge midpoint when the target
			// is left of it, and otherwise at the right-edge midpoint (left x plus width). It runs
			// 40 outward, turns vertically to the target's height and ends at the target.
			var isTargetLeftSide = targetMapObjectCanvasScaledScreenPos.x < panelCenterPosLeft.x;
			_basePoints[0] = new Vector2(panelCenterPosLeft.x + (isTargetLeftSide ? -(rectSize.x * pivot.x) : (rectSize.x * Mathf.Abs(pivot.x - 1))), panelCenterPosLeft.y); // begin point
			_basePoints[1] = new Vector2(Mathf.Min(_basePoints[0].x + PanelMargin * (isTargetLeftSide ? -1 : 1)), _basePoints[0].y); // margin x from begin
			_basePoints[2] = new Vector2(_basePoints[1].x, targetMapObjectCanvasScaledScreenPos.y); // margin x + target.y
			_basePoints[3] = targetMapObjectCanvasScaledScreenPos; // target

			var radius = 10f; //smooth curve level
			var fractions = 5; //eg. 3 => 90 /3 => 30 degree steps
			
			_pointsCache.Clear();
			_pointsCache.Add(_basePoints[0]);

			// Only the two inner points are corners. Each gets a quarter circle of radius 10
			// tangent to both legs, sampled at 0, 18, 36, 54 and 72 degrees because 90 * j / 5 is
			// integer division.
			for (var i = 1; i < _basePoints.Count - 1; i++)
			{
				var fromVec = (_basePoints[i - 1] - _basePoints[i]).normalized;
				var toVec = (_basePoints[i + 1] - _basePoints[i]).normalized;

				// For perpendicular unit legs the centre sits 10 along each leg. For example,
				// corner (100,50) with from (-1,0) and to (0,1) gives centre (90,60), arc start
				// (90,50) and arc end (100,60).
				var circleCenterPoint = _basePoints[i] + ((fromVec + toVec) * radius);
				
				var vecFromCircleToCurveStart = (_basePoints[i] + fromVec * radius - circleCenterPoint).normalized;
				var vecFromCircleToCurveEnd = (_basePoints[i] + toVec * radius - circleCenterPoint).normalized;
				
				// Angles use sin for x and cos for y, so 0 points up, 90 right, 180 down and 270
				// left. Only exact axis directions are recognised; anything else stays 0.
				var vecFromCircleToCurveStartAngle = 0f;
				if (vecFromCircleToCurveStart.x == 1.0f)
					vecFromCircleToCurveStartAngle = 90;

				if (vecFromCircleToCurveStart.y == -1)
					vecFromCircleToCurveStartAngle = 180;

				if (vecFromCircleToCurveStart.x == -1)
					vecFromCircleToCurveStartAngle = 270;


				float vecFromCircleToCurveEndAngle = 0f;
				if (vecFromCircleToCurveEnd.x == 1.0f)
					vecFromCircleToCurveEndAngle = 90;

				if (vecFromCircleToCurveEnd.y == -1)
					vecFromCircleToCurveEndAngle = 180;

				if (vecFromCircleToCurveEnd.x == -1)
					vecFromCircleToCurveEndAngle = 270;


				var curveDirection = 1f;
				// These start/end pairs run the other way round the circle, so the angle is
				// negated. In the example above, start 180 and end 90 give -1.
				if ((vecFromCircleToCurveStartAngle == 0 && vecFromCircleToCurveEndAngle == 270) || //on right
					(vecFromCircleToCurveStartAngle == 270 && vecFromCircleToCurveEndAngle == 180) || // on bottom
					(vecFromCircleToCurveStartAngle == 180 && vecFromCircleToCurveEndAngle == 90) || //on left
					(vecFromCircleToCurveStartAngle == 90 && vecFromCircleToCurveEndAngle == 0)) // on top

					curveDirection = -1;

				
				var forcedLineCutPoint = Vector2.zero;

				// Both corners use the midpoint of the vertical leg between them. Arc points past
				// it on either axis are dropped, so the two arcs cannot cross when that leg is
				// short.
				if (i == 1)
				{
					forcedLineCutPoint = _basePoints[i + 1] - ((_basePoints[i + 1] - _basePoints[i]) / 2);
				}

				if (i == 2)
				{
					forcedLineCutPoint = _basePoints[i - 1] - ((_basePoints[i - 1] - _basePoints[i]) / 2);
				}
				
				// For the second corner turning the other way, the start angle is moved to the
				// opposite side of the circle and wrapped back into 0–360 before it is negated.
				if (i == 2 && curveDirection == -1)
				{
					vecFromCircleToCurveStartAngle -= 180;
					if (vecFromCircleToCurveStartAngle < 0)
					{
						vecFromCircleToCurveStartAngle += 360;
					}
				}

				for (var j = 0; j < fractions; j++)
				{
					var angle = ((90 * j / fractions) + vecFromCircleToCurveStartAngle) * curveDirection;

					var newPoint = new Vector2(Mathf.Sin(Mathf.Deg2Rad * angle) * radius,
						Mathf.Cos((Mathf.Deg2Rad * angle) ) * radius) + circleCenterPoint;
					
					var applyPoint = newPoint != _pointsCache[_pointsCache.Count - 1];
					if (_basePoints[i].x < forcedLineCutPoint.x && newPoint.x > forcedLineCutPoint.x)
						applyPoint = false;
					
					if (_basePoints[i].x > forcedLineCutPoint.x && newPoint.x < forcedLineCutPoint.x)
						applyPoint = false;
					
					if (_basePoints[i].y < forcedLineCutPoint.y && newPoint.y > forcedLineCutPoint.y)
						applyPoint = false;
					
					if (_basePoints[i].y > forcedLineCutPoint.y && newPoint.y < forcedLineCutPoint.y)
						applyPoint = false;
					
					if (applyPoint)
						_pointsCache.Add(newPoint);
				}
			}
			
			_pointsCache.Add(_basePoints[_basePoints.Count - 1]);
			

			// Converts the points to fractions of the scaled screen. With a 1920-pixel-wide screen
			// and canvas scale 2 the divisor is 960, so x 480 becomes 0.5.
			for (var i = 0; i < _pointsCache.Count; i++)
			{
				_pointsCache[i] = _pointsCache[i] / (resolutionVec / MainCanvas.CanvasScale);

			}

			_pathCanvas.Clear();

			// The line width is divided by canvas scale. The start dot's radius is 6 divided by
			// screen width, in the same fractional units.
			_pathCanvas.DrawPath(_pointsCache.ToArray(), new StrokeStyle(_trailColor, LineWidth / MainCanvas.CanvasScale, StrokeScaleMode.Absolute));
			_pathCanvas.DrawCircle(_pointsCache[0], 6f / resolutionVec.x, _trailColor);
		}

		/// <summary>
		/// Shows or hides the trail for the current view; when the view allows it again, the trail
		/// returns to the state last asked for (e.g. shown while the panel floats).
		/// </summary>
		public void SetActiveInView(bool active)
		{
			SetActiveInView(active, _requestedActive);
		}

		public void SetActiveInView(bool active, bool isActiveNow)
		{
			_showInCurrentView = active;
			SetActive(isActiveNow);
		}

		public void Activate()
		{
			SetActive(true);
		}

		public void Deactivate()
		{
			SetActive(false);
		}
		
		public void SetActive(bool active)
		{
			_requestedActive = active;
			// The view can only hide the trail: a hidden view forces false while the request is
			// kept. For example, Deactivate, then SetActiveInView(false), then
			// SetActiveInView(true) leaves the trail hidden.
			if (!_showInCurrentView)
				active = false;

			_pathCanvas.gameObject.SetActive(active);

			_active = active;
		}

		public void Destroy()
		{
			if (_isDestroyed)
				return;
			
			_isDestroyed = true;

			Object.Destroy(_pathCanvas.gameObject);

			// Hides the shared container when it reports no children.
			Parent.gameObject.SetActive(Parent.childCount > 0);
		}
	}
}
