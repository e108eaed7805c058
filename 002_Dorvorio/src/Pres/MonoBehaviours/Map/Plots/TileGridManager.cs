using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Sirenix.Utilities;
using UnityEngine;


namespace Dorvorio.Pres.MonoBehaviours.Map.Plots
{
  /// <summary>
  /// Hides labels that sit too close to an already shown label, using a quadtree to limit work to
  /// tiles near the camera view.
  /// </summary>
  public class TileGridManager
  {
    private readonly float cellSize;
    public float _zoomScaler = 14f;
    public float _distanceBetweenLabels = 1.2f;
    private readonly QuadTree<ObjectLabel> quadTree;
    private bool _isInitialized;
    private bool _isFirstVisibilityUpdate = true;

    public TileGridManager(float cellSize, Vector2 worldBounds)
    {
      this.cellSize = cellSize;

      // Quadtree over the world rectangle, x by y, with 16 and 64 passed as its limits.
      quadTree = new QuadTree<ObjectLabel>(new Rect(0f, 0f, worldBounds.x, worldBounds.y), 16, 64);
      // Unsubscribe first so the handler is never attached twice.
      CameraManager.Instance.OnCameraChangedLight -= UpdateVisibility;
      CameraManager.Instance.OnCameraChangedLight += UpdateVisibility;
      _isInitialized = true;
    }

    private void UpdateVisibility()
    {
      // Spacing grows with zoom-out: at orthographic size 28 the radius is 1.2 * 28 / 14 = 2.4
      // units.
      var radius = _distanceBetweenLabels * 
        (Navigation.CameraManager.Instance.MapCamera.Camera.orthographicSize / _zoomScaler);
      

      var radiusSquared = radius * radius;

      var cameraViewArea = CameraManager.Instance.MapCamera.GetCameraRect(orthographic: false);
      // Expanded by the radius so labels just outside the view still suppress neighbours inside
      // it.
      cameraViewArea = cameraViewArea.Expand(radius);

      var visibleTiles = quadTree.GetSubTilesWithItems()
        .Where(tile => cameraViewArea.Overlaps(tile.Area))
        .ToList();


      // Create a thread-safe collection to store more pooints that are not needed to be shown
      var visibilityChanges = new ConcurrentDictionary<ObjectLabel, bool>();

      // Preprocess points that are from the WALL ZONE selected and are visible by game settings slider value,
      // so we don't have to resolve this n*n times in the overlapping check
      foreach (var tile in visibleTiles)
      {
        foreach (var point in tile.ReturnQuadTreeTileItems())
        {
          // Only on the first pass are labels the game settings allow marked visible by the grid.
          if (_isFirstVisibilityUpdate)
          {
            if (point.IsVisible.Invoke())
            {
              point.IsVisibleByTileGrid = true;
            }
          }

          // Every candidate starts visible; the overlap passes only ever clear flags.
          visibilityChanges[point] = true;
        }
      }

      // Get all needed visible points
      var allVisiblePoints = visibleTiles
        .SelectMany(tile => tile.ReturnQuadTreeTileItems())
        .Distinct()
        .ToList();

      // At least 50, so small sets always take the sequential pass, which keeps the earlier label
      // of each close pair.
      var arrayResolveThreshold = Math.Max(50, allVisiblePoints.Count / 10);

      // This is better to do for smaller amounts of points.
      // For example for lower amount of points for the points of one Wall Zone,
      // for better clickability
      if (allVisiblePoints.Count < arrayResolveThreshold)
      {
        // Compare all points with all other points and set visibility accordingly
        for (var i = 0; i < allVisiblePoints.Count; i++)
        {
          var point1 = allVisiblePoints[i];

          if (point1.IsVisible.Invoke() == false)
            continue;

          // A label already hidden by an earlier one cannot hide others.
          if (visibilityChanges[point1] == false)
            continue;

          for (var j = i + 1; j < allVisiblePoints.Count; j++)
          {
            var point2 = allVisiblePoints[j];

            if (visibilityChanges[point2] == false)
              continue;

            if (IsOverlapping(point1, point2, radiusSquared))
            {
              visibilityChanges[point2] = false;
            }
          }
        }
      }
      // Resolve the array in parallel for bigger amounts of points
      // For example for the region and city scale where tens and hundreds of rigs are present
      else
      {
        // Parallel pass: hide order depends on scheduling, so which label of a close group
        // survives can vary between runs.
        Parallel.For(0, allVisiblePoints.Count, i =>
        {
          var point1 = allVisiblePoints[i];

          if (point1.IsVisible.Invoke() == false)
            return;

          if (visibilityChanges[point1] == false)
            return;

          for (var j = i + 1; j < allVisiblePoints.Count; j++)
          {
            var point2 = allVisiblePoints[j];

            if (visibilityChanges[point2] == false)
              continue;

            if (IsOverlapping(point1, point2, radiusSquared))
            {
              visibilityChanges[point2] = false;
            }
          }
        });
      }

      // Apply visibility changes in bulk to all points
      foreach (var entry in visibilityChanges)
      {
        // Labels outside the visible tiles are not in the dictionary and keep their previous flag.
        entry.Key.IsVisibleByTileGrid = entry.Value;
      }

      _isFirstVisibilityUpdate = false;
    }

    /// <summary>
    /// Hovered labels and labels in different filter states never count as overlapping, so they
    /// stay shown.
    /// </summary>
    private bool IsOverlapping(ObjectLabel label1, ObjectLabel label2, float radiusSquared)
    {
      if (label1.IsMapObjectHovered)
        return false;

      if (label2.IsMapObjectHovered)
        return false;
      
      // Skip if labels are in different filtering states
      if (label1.IsMapObjectActiveByFilter.Value != label2.IsMapObjectActiveByFilter.Value)
        return false;

      // Calculate squared distance
      var delta = label1.WorldPosition - label2.WorldPosition;
      var distanceSquared = delta.sqrMagnitude; // Faster than Vector3.Distance

      // Squared distances avoid a square root; strict less-than means labels exactly one radius
      // apart both stay.
      return distanceSquared < radiusSquared;
    }

    public void AddPoint(Vector3 point, ObjectLabel label)
    {
      // Define the bounds to add
      var size = 0.5f;
      // Map uses the x/z plane: world z becomes the rect's y, in a 0.5 unit square centred on the
      // point.
      var bounds = new Rect(point.x - size / 2, point.z - size / 2, size, size);

      quadTree.Add(label, bounds);
    }
  }
}
