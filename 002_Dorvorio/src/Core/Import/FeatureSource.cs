using System;
using Dorvorio.IO.utils;
using GeoJSON.Net.Feature;

namespace Dorvorio.Core.Import
{
    /// <summary>
    /// An import source of features handed over directly (e.g. the geometry of map objects), with
    /// no file behind it.
    /// </summary>
    public class FeatureSource : IImportSource
    {
        public FeatureSource(FeatureCollection data)
        {
            Data = data;
        }

        /// <summary>The features handed over.</summary>
        public FeatureCollection Data { get; private set; }

        /// <summary>True when there is at least one feature.</summary>
        public bool DataValid => Data?.Features != null && Data.Features.Count > 0;

        public ImportType ImportType => ImportType.GenericFeature;

        /// <summary>Always null: there are no files to check.</summary>
        public FileImportValidity FileValidity => null;

        public void Dispose()
        {
            Data = null;
        }
    }
}
