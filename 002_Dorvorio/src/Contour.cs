/*
 * Holds one contour line as a list of 3D points plus the single elevation they share.
 */
using System.Collections.Generic;
using UnityEngine;
using CoordinateSharp;
using Newtonsoft.Json;

namespace Dorvorio
{
    public class Contour
    {

        public System.Collections.Generic.List<UnityEngine.Vector3> PointCoordinates { get; set; }


        public float Elevation { get; set; }

        public Contour(System.Collections.Generic.List<UnityEngine.Vector3> pointCoordinates, float elevation)
        {
            // The caller's list is stored by reference, so later edits to it show here.
            PointCoordinates = pointCoordinates;
            Elevation = elevation;
        }
    }
}
