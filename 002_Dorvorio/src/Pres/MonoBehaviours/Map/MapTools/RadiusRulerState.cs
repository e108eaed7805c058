/*
 * Undo snapshot of a radius ruler's centre position and segment radii. Restoring sets the centre
 * first and then rebuilds the segments from the stored radii.
 */
using System.Collections.Generic;
using Dorvorio.Undoables;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    internal class RadiusRulerState : IRevertableState
    {
        private readonly RadiusRulerToolObject _rulerVertex;
        private readonly Vector2d _geoPosition;
        private readonly IEnumerable<double> _geoRadiuses;
        /// <summary>
        /// The undo target is the ruler's geo point, not the ruler itself.
        /// </summary>
        public IRevertableObject RevertableObject => _rulerVertex._geoPoint;

        internal RadiusRulerState(RadiusRulerToolObject rulerVertex)
        {
            _rulerVertex = rulerVertex;
            _geoPosition = rulerVertex.GeoPosition;
            // Stores a copy of the segment radii, so the radii read on restore
            // are the ones taken with this snapshot.
            _geoRadiuses = new List<double>(rulerVertex.SegmentRadiuses);
        }
        
        public IRevertableState SetState()
        {
            // The geo point's current state is read before anything changes and is returned as the
            // inverse.
            var current = RevertableObject.GetState();
            _rulerVertex._geoPoint.SetGeoPosition(_geoPosition);
            // Applied after the position because SetRadiusSegments ends by moving every segment to
            // the current centre.
            _rulerVertex.SetRadiusSegments(_geoRadiuses);
            return current;
        }

        public bool CancelState()
        {
            // True once the ruler has been destroyed.
            return !_rulerVertex;
        }
    }
}
