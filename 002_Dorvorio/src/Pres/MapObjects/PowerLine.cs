/*
 * A line map object for power lines that keeps the line behavior of AbstractLineMapObject, reports
 * DataType.PowerLine and a LoopLine value of false, and adds no state of its own.
 */
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects
{
    public class PowerLine : AbstractLineMapObject
    {
        public override DataType DataType => DataType.PowerLine;
        public override bool LoopLine => false;

        public PowerLine(Feature f, SubLayer layer) : base(f, layer)
        {
        }
    }
}
