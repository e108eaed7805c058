using System;
using Dorvorio.IO.utils;
using GeoJSON.Net.Feature;

namespace Dorvorio.Core.Import
{
    /// <summary>
    /// Where the features of an import come from (a picked file, features handed over, a deep
    /// link), with their validity.
    /// </summary>
    public interface IImportSource : IDisposable
    {
        /// <summary>
        /// The parsed features, or null before parsing.
        /// </summary>
        FeatureCollection Data { get; }

        /// <summary>
        /// True when the source checked out as importable.
        /// </summary>
        bool DataValid { get; }

        /// <summary>
        /// How the features are brought in.
        /// </summary>
        ImportType ImportType { get; }

        /// <summary>
        /// The result of checking the picked files, or null before the check.
        /// </summary>
        FileImportValidity FileValidity { get; }
    }
}
