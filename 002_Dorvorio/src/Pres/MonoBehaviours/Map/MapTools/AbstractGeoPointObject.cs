/*
 * Keeps an ordered list of GeoPoint children under this tool object and re-broadcasts their
 * changes as its own events. NewGeoPoint creates each point. It parents the point's GameObject to
 * this transform and connects the point's position, hover and delete callbacks to this object's
 * Action fields. PointsCount, SetPoints, AddPoint, InsertPoint, SetPoint and RemovePoint all
 * change the protected _points list, and each raises OnPointsCollectionChanged when it changes
 * something. Read helpers turn the current points into world-space vectors, a centroid or indexes
 * for subclasses and listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    /// <summary>
    /// Base abstract class used to visualize objects such as Ruler
    /// </summary>
    ///
    public abstract class AbstractGeoPointObject : ToolObject
    {
        #region Events

        /// <summary>
        /// Raised by PointsCount, SetPoint, InsertPoint and RemovePoint, so a single SetPoints call
        /// can raise it several times.
        /// </summary>
        public Action OnPointsCollectionChanged;
        /// <summary>
        /// Relayed from each point's own update callbacks, which NewGeoPoint connects.
        /// </summary>
        public Action OnPointUpdate;
        public Action<GeoPoint> OnPointPositionUpdate;
        /// <summary>
        /// Raised inside NewGeoPoint before the new point is in _points and before its hover and
        /// delete handlers are attached, so a handler can't find it by index yet.
        /// </summary>
        public Action<GeoPoint> OnPointAdd;

        public Action<GeoPoint> OnPointHoverEnter;
        public Action OnPointHoverExit;

        #endregion

        #region Points

        /// <summary>
        /// Points are owned here. Each is a child GameObject that is destroyed on removal.
        /// </summary>
        public IEnumerable<GeoPoint> Points => _points;

        /// <summary>
        /// Read only when a point is created: NewGeoPoint passes its inverse to GeoPoint.Init, so
        /// changing it later leaves existing points as they are.
        /// </summary>
        public bool HideNewPoints { get; set; }

        /// <summary>
        /// Counter for GameObject names that only grows, so names are not reused after removal:
        /// once Point_0 to Point_2 are cleared, the next point is Point_3.
        /// </summary>
        private int pointNumber;

        public int PointsCount
        {
            get => _points.Count;
            set
            {
                // Zero or negative destroys all point objects, clears the list and raises
                // OnPointsCollectionChanged.
                if (value <= 0)
                {
                    bool hadPoints = _points.Count > 0;
                    for (int i = 0; i < _points.Count; i++)
                    {
                        Destroy(_points[i].gameObject);
                    }
                    _points.ClearCollection();
                    if (hadPoints)
                    {
                        OnPointsCollectionChanged?.Invoke();
                    }
                    return;
                }

                // Shrinking trims from the end, so going from 5 to 3 destroys indexes 4 then 3.
                // Growing appends new points. Either way only one notification is raised, and none
                // if the count already matched.
                bool changed = false;
                while (_points.Count > value)
                {
                    Destroy(_points[_points.Count - 1].gameObject);
                    _points.RemoveAt(_points.Count - 1);
                    changed = true;
                }

                while (_points.Count < value)
                {
                    _points.Add(NewGeoPoint());
                    changed = true;
                }

                if (changed)
                {
                    OnPointsCollectionChanged?.Invoke();
                }
            }
        }

        #endregion

        #region Manage Points

        /// <summary>
        /// Resizes first, so surplus points are destroyed and missing ones created, then positions
        /// each point by index. Every SetPoint also raises OnPointsCollectionChanged, so n points
        /// give up to n + 1 notifications. An empty list clears all points.
        /// </summary>
        public void SetPoints(List<Vector2d> geoPoints)
        {
            PointsCount = geoPoints.Count;
            for (int i = 0; i < PointsCount; i++)
            {
                SetPoint(i, geoPoints[i]);
            }
        }

        public void SetPoints(List<Vector3> geoPoints)
        {
            PointsCount = geoPoints.Count;
            for (int i = 0; i < PointsCount; i++)
            {
                SetPoint(i, geoPoints[i]);
            }
        }

        /// <summary>
        /// Growing PointsCount appends an unpositioned point and SetPoint then moves that last
        /// point, so listeners get two collection notifications.
        /// </summary>
        public GeoPoint AddPoint(Vector2d position)
        {
            PointsCount++;
            return SetPoint(PointsCount - 1, position);
        }

        public GeoPoint AddPoint(Vector3 position)
        {
            PointsCount++;
            return SetPoint(PointsCount - 1, position);
        }

        /// <summary>
        /// Bypasses PointsCount, so the collection event fires once, after the point already has
        /// its position.
        /// </summary>
        public GeoPoint InsertPoint(Vector3 position, int index)
        {
            var newPt = NewGeoPoint();
            _points.Add(newPt, index);
            newPt.SetWorldPosition(position);
            OnPointsCollectionChanged?.Invoke();
            return newPt;
        }

        /// <summary>
        /// Converts the geo coordinate to a world position through the map manager, then defers to
        /// the Vector3 overload.
        /// </summary>
        public GeoPoint SetPoint(int index, Vector2d position)
        {
            Vector3 pos = AppManagers.MapManager.Instance.GeoToWorldPosition(position);
            return SetPoint(index, AppManagers.MapManager.Instance.GeoToWorldPosition(position));
        }

        /// <summary>
        /// The index must already exist; grow the list first with PointsCount or AddPoint.
        /// </summary>
        public GeoPoint SetPoint(int index, Vector3 position)
        {
            var pt = _points[index];
            pt.SetWorldPosition(position);
            _points.AssignItemAtIndex(pt, index);
            OnPointsCollectionChanged?.Invoke();
            return pt;
        }

        /// <summary>
        /// Also the target of each point's OnDeleting callback, so a point deleting itself is
        /// removed and destroyed here.
        /// </summary>
        public void RemovePoint(GeoPoint point)
        {
            _points.Remove(point);
            Destroy(point.gameObject);
            OnPointsCollectionChanged?.Invoke();
        }

        #endregion

        #region Init

        private GeoPoint NewGeoPoint()
        {
            var newPt = new GameObject { name = "Point_" + (pointNumber) }.AddComponent<GeoPoint>();
            pointNumber++;
            newPt.transform.SetParent(transform);
            newPt.Init(!HideNewPoints);
            newPt.OnPositionUpdate += () => OnPointUpdate?.Invoke();
            newPt.OnGeoPointUpdate += (pt) => OnPointPositionUpdate?.Invoke(pt);
            OnPointAdd?.Invoke(newPt);

            newPt.OnHoverEnter += () => OnPointHoverEnter?.Invoke(newPt);
            // Hover enter is wrapped in a lambda that reads OnPointHoverEnter when it fires. Hover
            // exit instead adds the delegate OnPointHoverExit holds right now, so handlers
            // assigned to OnPointHoverExit later are not called by this point.
            newPt.OnHoverExit += OnPointHoverExit;
            newPt.OnDeleting = () => RemovePoint(newPt);
            return newPt;
        }

        protected double GetDistance(GeoPoint pt1, GeoPoint pt2)
        {
            return RulerExtensions.GetGeoDistance(pt1.GeoPosition, pt2.GeoPosition);
        }

        #endregion Init

        /// <summary>
        /// Gets the index of the point in the line
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public int GetGeoPointIndex(GeoPoint point)
        {
            return _points.IndexOf(point);
        }

        /// <summary>
        /// Gets points coordinates as Vector3
        /// </summary>
        /// <param name="resetY">If true, y positions are counted as 0</param>
        /// <returns>List of Vector3 points</returns>
        public List<Vector3> GetPointsVector3(bool resetY = false)
        {
            var points = new List<Vector3>();

            // Unity's bool conversion on the component skips entries that are null or already
            // destroyed.
            foreach (var p in Points.Where(p=>p))
            {
                Vector3 polyPoint = p.WorldPosition;
                points.Add(new Vector3(polyPoint.x, resetY ? 0 : polyPoint.y, polyPoint.z));
            }

            return points;
        }

        public List<Vector2> GetPointsVector2()
        {
            var points = new List<Vector2>();

            foreach (var p in Points.Where(p => p))
            {
                Vector3 polyPoint = p.WorldPosition;
                points.Add(new Vector2(polyPoint.x, polyPoint.z));
            }

            return points;
        }

        public Vector3 WorldCenter()
        {
            // Average of all point positions; zero when there are no points.
            var center = Vector3.zero;
            foreach (var point in Points)
            {
                center += point.WorldPosition;
            }
            // Points at (0,0,0) and (2,0,4) give (1,0,2). Unlike the vector getters, this loop
            // does not filter destroyed points.
            return _points.Count > 0 ? center / _points.Count : center;
        }

        public int GetIndex(GeoPoint pt)
        {
            return _points.IndexOf(pt);
        }

        /// <summary>
        /// Only these three are reset; the hover, collection-change and destroy callbacks keep
        /// their handlers.
        /// </summary>
        public void ClearEvents()
        {
            OnPointAdd = null;
            OnPointPositionUpdate = null;
            OnPointUpdate = null;
        }


        /// <summary>
        /// Unity calls this message when the object is destroyed; the attribute tells JetBrains
        /// tools the private method is in use.
        /// </summary>
        [UsedImplicitly]
        private void OnDestroy()
        {
            OnDestroying?.Invoke();
        }

        public Action OnDestroying;

        /// <summary>
        /// Subclasses read the list directly, while the public methods above are what raise the
        /// change events.
        /// </summary>
        protected readonly RearrangableList<GeoPoint> _points = new RearrangableList<GeoPoint>();
    }
}
