/*
 * Plain data holders for a weather forecast: readings kept as text, plus a list of precipitation
 * estimates, each with an average, an end time and a glyph URL.
 */
using System;
using System.Collections.Generic;

namespace Dorvorio.Models.Weather
{
    public class Forecast
    {
        /// <summary>
        /// Values are stored as strings, so nothing here parses them or converts units.
        /// </summary>
        public string Temperature { get; set; }

        public string WindDirectionName { get; set; }

        public string WindDirectionDegrees { get; set; }

        public string WindSpeedName { get; set; }

        public string WindSpeedMPS { get; set; }

        public List<PrecipitationEstimate> PrecipitationEstimates { get; set; }

        public string WaveHeight { get; set; }
    }

    public class PrecipitationEstimate
    {
        public double Avg { get; set; }
        public DateTime To { get; set; }
        public string GlyphURL { get; set; }
    }
}
