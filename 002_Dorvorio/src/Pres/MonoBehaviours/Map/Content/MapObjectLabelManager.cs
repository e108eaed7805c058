/*
 * Keeps a static registry of map objects that may carry labels, decides which ones qualify, and
 * refreshes their positions. Init waits for the camera manager, then sets up the "Labels" canvas
 * behind the UI. In the light version it also fades that canvas as the camera moves; each time the
 * delayed flag shows labels again, it triggers a full refresh. Content count changes and label
 * setting changes go through DirtyAll, which schedules RefreshAll two frames later, and a named
 * 5-second timer also calls RefreshAll. RefreshAll rebuilds _activeAssignees from _assignees in
 * RefreshCollection, then updates positions at once and again on the next frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
  public static class MapObjectLabelManager
  {
    /// <summary>
    /// Every registered map object and view type pair; Add skips a pair that is already here,
    /// because Contains uses Assignee equality.
    /// </summary>
    private static readonly List<Assignee> _assignees = new();
    /// <summary>
    /// The subset that passed ShowLabel in the most recent RefreshCollection; RefreshPositions
    /// walks only this list.
    /// </summary>
    private static List<Assignee> _activeAssignees = new();
    private static Transform _parent;
    /// <summary>
    /// Global switch: while false, ShowLabel rejects every assignee.
    /// </summary>
    private static bool _overrideLabelsOn = true;
    private static FadeableElement _fader;
    private static bool _lightVersion = true;  // true = only show when cam not moving
    /// <summary>
    /// Created only in the light version; its IsOn change drives SetLabelsVisible.
    /// </summary>
    private static DelayedBool _delayedShowLabels;
    /// <summary>
    /// Creates the "Labels" child canvas on first access and reuses it after that.
    /// </summary>
    public static Transform Parent => _parent ??= UiManager.Instance.Canvases.MainCanvas.UiBehind
      .AddChildCanvas("Labels");

    public static void SetOverrideLabelsOn(bool on)
    {
      _overrideLabelsOn = on;
      // Goes through DirtyAll rather than refreshing immediately.
      DirtyAll();
    }

    public static void Init()
    {
      // Everything below needs the camera manager, so setup is deferred until it reports that it
      // is initialized.
      CameraManager.OnInitialized(() =>
      {
        Parent.SetAsFirstSibling();
        var canvas = Parent.GetComponent<Canvas>();
        // With overrideSorting on, sorting order -1 draws this canvas below canvases that use the
        // default order 0.
        canvas.overrideSorting = true;
        canvas.sortingOrder = -1;

        if (_lightVersion)
        {
          _fader = Parent.gameObject.AddComponent<FadeableElement>();
          _delayedShowLabels = new DelayedBool(0.4f, shouldIncludeFrames: true); // avoid flashing labels early
          _delayedShowLabels.IsOn.OnChanged += SetLabelsVisible;
          CameraManager.Instance.CameraIsMoving.OnChanged += isMoving =>
          {
            _delayedShowLabels.Set(!isMoving);
          };
        }
        else
        {
          CameraManager.Instance.CurrentViewType.OnValueChanged += RefreshAll; // force since EditModule doesn't change layers
          CameraManager.Instance.OnCameraChangedLightLate += RefreshCollection;
          CameraManager.OnCameraChanged += RefreshPositions;
        }
        // Objects appearing, disappearing or being filtered change which labels qualify, so both
        // counts schedule a full refresh.
        Singleton<ContentManager>.Instance.ActiveMapObjectCount.OnValueChanged += DirtyAll;
        Singleton<ContentManager>.Instance.TotalMapObjectCount.OnValueChanged += DirtyAll;
        LabelSettings.OnAnyLabelSettingsActiveChanged += DirtyAll;
        RefreshAll();
        StartPeriodicRefresh();
      });
    }

    public static void DirtyAll()
    {
      InputHandler.Instance.CallNextFrame(RefreshAll, 2); // 1 frame just wasn't enough for labels
    }

    private static void RefreshAll()
    {
      RefreshCollection();
      RefreshPositions();
      // Positions are refreshed a second time one frame later, after the rest of the frame's
      // updates have run.
      InputHandler.Instance.CallNextFrame(RefreshPositions);
    }

    private static void RefreshCollection()
    {
      // Zoom and camera are read once and shared by every ShowLabel call in this pass.
      var zoomLevel = CameraManager.Instance.ActiveCamera.CameraZoom;
      var cam = CameraManager.Instance.Camera;

      // Label rules in order: global override on, Map or Document mode, object not removed,
      // visualizer present, layer labels enabled, zoom in range, position on screen.
      bool ShowLabel(Assignee assignee)
      {
        if (!_overrideLabelsOn)
          return false;

        var mode = (ViewType)CameraManager.Instance.CurrentViewType;
        if (mode != ViewType.Map && mode != ViewType.Document)
          return false;

        // A removed object is dropped from the registry here, so later passes no longer see it.
        if (assignee.MapObject.IsRemoved)
        {
          Remove(assignee);
          return false;
        }

        // Both visualizer flags must be true; otherwise the object gets no label.
        if (assignee.MapObject.CanGetVisualizer && assignee.MapObject.CanGetVisualizerByClusters)
        {
          var settings = assignee.MapObject.Layer.Settings.LabelSettings;

          if (!settings.IsEnabled)
            return false;

          if (!settings.ZoomRange.Includes(zoomLevel))
            return false;

          return cam.IsVisibleByCamera(assignee.Position);
        }

        return false;
      }

      // The active list is rebuilt from scratch: qualifying assignees get a label and are listed,
      // and all the others have their label cleared.
      _activeAssignees.Clear();
      for (int i = 0; i < _assignees.Count; i++)
      {
        var assignee = _assignees[i];
        if (ShowLabel(assignee))
        {
          assignee.AssignLabel();
          _activeAssignees.Add(assignee);
        }
        else
          assignee.ClearLabel();
      }
    }

    private static void RefreshPositions()
    {
      for (int i = 0; i < _activeAssignees.Count; i++)
      {
        _activeAssignees[i].RefreshLabel();
      }
    }

    private static void OnCameraMovingChanged(bool isMoving)
    {
      SetLabelsVisible(!isMoving);
    }

    /// <summary>
    /// Fades the label canvas. When it is shown again, positions and eligibility may be stale after
    /// the camera moved, so it runs a full refresh.
    /// </summary>
    private static void SetLabelsVisible(bool isVisible)
    {
      _fader.SetVisible(isVisible);
      if (isVisible)
        RefreshAll();
    }

    /// <summary>
    /// Removed objects are not registered. A second Add with the same object and view type leaves
    /// the registry unchanged, because Contains uses Assignee.Equals.
    /// </summary>
    public static void Add(MapObject mapObject, ViewType viewMode)
    {
      if (mapObject.IsRemoved)
      {
        Remove(mapObject, viewMode); // just in case
        return;
      }
      var assignee = new Assignee(mapObject, viewMode);
      if (_assignees.Contains(assignee))
      {
        return;
      }
      _assignees.Add(assignee);
    }

    /// <summary>
    /// Matches only on MapObject, so the first assignee for that object is removed whatever its
    /// view type; a null object is ignored.
    /// </summary>
    public static void Remove(MapObject mapObject, ViewType viewMode)
    {
      if (mapObject == null)
        return;
      for (int i = 0; i < _assignees.Count; i++)
      {
        var assignee = _assignees[i];
        if (assignee.MapObject == mapObject)
        {
          assignee.ClearLabel();
          _assignees.SwapRemove(i);
          return;
        }
      }
    }

    private static void Remove(Assignee assignee)
    {
      assignee.ClearLabel();
      _assignees.SwapRemove(assignee);
    }

    internal static void StartPeriodicRefresh()
    {
      // Registers RefreshAll under a fixed timer id with a 5-second interval.
      InputHandler.Instance.CallTimerId("MapObjectLabelManager_refresh", 5f, RefreshAll);
    }

    /// <summary>
    /// Pairs a map object with a view type and caches the world center of its bounding box.
    /// Equality and hashing use only these two values, which lets the registry detect duplicates.
    /// </summary>
    internal class Assignee : IEquatable<Assignee>, IDisposable
    {
      public MapObject MapObject { get; }
      public Vector3 Position { get; private set; }
      public ViewType ViewMode { get; }
      public MapObjectLabel Label { get; private set; }
      public bool HasLabel => Label != null;

      public Assignee(MapObject mapObject, ViewType viewMode)
      {
        MapObject = mapObject;
        AssignPosition();
        ViewMode = viewMode;
        Label = null;
        // Keeps Position in step with geometry changes; Dispose removes this subscription.
        mapObject.OnGeometryUpdated += AssignPosition;
      }

      private void AssignPosition()
      {
        Position = MapObject.BoundingBox.CenterWorld;
        Label?.RefreshPosition(Position);
      }

      public void ClearLabel()
      {
        if (!HasLabel)
          return;
        Label = null;
      }

      public void AssignLabel()
      {
        if (HasLabel)
          return;
      }

      public void RefreshLabel()
      {
        Label?.RefreshPosition();
      }

      public bool Equals(Assignee other)
      {
        if (other is null)
          return false;
        if (ReferenceEquals(this, other))
          return true;
        return Equals(MapObject, other.MapObject) && ViewMode == other.ViewMode;
      }

      public override bool Equals(object obj)
      {
        if (obj is null)
          return false;
        if (ReferenceEquals(this, obj))
          return true;
        if (obj.GetType() != this.GetType())
          return false;
        return Equals((Assignee)obj);
      }

      public override int GetHashCode()
      {
        // Combines the object hash with the view type; for example, object hash 10 and ViewMode 2
        // give 3970 ^ 2 = 3968.
        return ((MapObject != null ? MapObject.GetHashCode() : 0) * 397) ^ (int)ViewMode;
      }

      public override string ToString()
      {
        // Returns "--" when there is no object or no name.
        var name = MapObject?.Name;
        if (name == null)
          return "--";
        return (string)name;
      }

      public void Dispose()
      {
        if (MapObject != null)
          MapObject.OnGeometryUpdated -= AssignPosition;
      }
    }
  }
}
