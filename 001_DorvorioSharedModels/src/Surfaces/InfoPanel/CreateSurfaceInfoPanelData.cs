/*
 * Builds the two-tab info panel for a surface: a "General" tab with name, datum, domain, origin,
 * pixel size and value range, and a "Coordinate Info" tab with file type and five corner points.
 * CreateInfoPanelData is the only entry point. It first sets the static `_coordinateType` label
 * from the datum, and both tab builders then read that label into their row keys. Both tab
 * builders must therefore run after that assignment. Every row is a string key/value pair in a
 * dictionary, and numeric values are parsed and printed with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.InfoPanels;

namespace Dorvorio.Shared.Models.Surfaces.InfoPanel
{
    public class CreateSurfaceInfoPanelData
    {
        /// <summary>
        /// Static, so the value is shared by every call; it holds "UTM" until the first
        /// CreateInfoPanelData call replaces it.
        /// </summary>
        private static string _coordinateType = "UTM";

        public static InfoPanelViewModel CreateInfoPanelData(System.Guid id, ISurface surface)
        {
            // This is a substring test, so any datum containing "ED50" is labelled UTM; anything
            // else, such as "WGS84", is labelled "Long/Lat". It must come before the tab builders,
            // which embed the label in their keys.
            _coordinateType = surface.GeodeticDatum.Contains("ED50") ? "UTM" : "Long/Lat";
            SerializableTextListTabViewModel generalInfo = GetGeneralInfoViewModelSurface(surface);
            SerializableTextListTabViewModel fileConversionInfo = GetFileConversionInfoViewModelSurface(surface);
            // The tabs appear in this order: General first, then Coordinate Info.
            IInfoPanelTab[] tabViewModels = { generalInfo, fileConversionInfo };

            var infoPanelViewModel = new InfoPanelViewModel(surface.Name, DataType.Surface, "Surface",
                id, tabViewModels);
            return infoPanelViewModel;
        }

        private static SerializableTextListTabViewModel GetGeneralInfoViewModelSurface(ISurface surface)
        {
            // Dictionary.Add throws on a duplicate key, so each branch below adds each key at most
            // once.
            var gridData = new Dictionary<string, string>();
            bool knowsDomain = false;
            // Checks that the domain is a named member: an enum value cast from an undefined
            // number prints as digits and so is not in this list.
            string[] domains = Enum.GetNames(typeof(Domain));

            gridData.Add("File name", surface.Name);

            if (surface.GeodeticDatum.Contains("ED50"))
            {
                // A zone of 31 is shown as "31N"; the zone row appears only for ED50 datums.
                gridData.Add("Utm zone", surface.UtmZone + "N");
            }

            gridData.Add("Geodetic datum", surface.GeodeticDatum);

            if ((surface.Domain != Domain.Unknown) && (domains.Contains(surface.Domain.ToString())))
            {
                // Defined domains other than Meter, Feet and Millisecond add no "Domain" row but
                // still set knowsDomain.
                if (surface.Domain == Domain.Meter || surface.Domain == Domain.Feet)
                    gridData.Add("Domain", "Depth");
                else if (surface.Domain == Domain.Millisecond)
                    gridData.Add("Domain", "Time");

                knowsDomain = true;
            }
            else
            {
                gridData.Add("Domain", "Unknown");
            }

            if (surface.Metadata.Origin == null)
                gridData.Add("Origin (" + _coordinateType + ")", "Unknown");
            else
            {
                // Origin must look like "x,y". Each part is truncated toward zero by the int cast,
                // so "500123.7,6700456.2" shows as "500123, 6700456". A string without a comma
                // makes index 1 throw.
                var originList = surface.Metadata.Origin.Split(',');
                var xOrigin = (int)Convert.ToDouble(originList[0], CultureInfo.InvariantCulture);
                var yOrigin = (int)Convert.ToDouble(originList[1], CultureInfo.InvariantCulture);
                gridData.Add("Origin (" + _coordinateType + ")", xOrigin + ", " + yOrigin);
            }

            if (surface.Metadata.Size == null)
            {
                gridData.Add("Resolution: Horizontal", "Unknown");
                gridData.Add("Resolution: Vertical", "Unknown");
            }
            else
            {
                var sizeList = surface.Metadata.Size.Split(',');
                // Size parts must be whole numbers: "1024,768" gives "1024 pixels" and "768
                // pixels", while "10.5" throws FormatException.
                var sizeX = Convert.ToInt32(sizeList[0], CultureInfo.InvariantCulture);
                var sizeY = Convert.ToInt32(sizeList[1], CultureInfo.InvariantCulture);
                gridData.Add("Resolution: Horizontal", sizeX + " pixels");
                gridData.Add("Resolution: Vertical", sizeY + " pixels");
            }

            // Math.Round uses banker's rounding at two decimals, so -2345.678 becomes -2345.68 and
            // 1.125 becomes 1.12.
            double surfMinValue = Math.Round(surface.Metadata.Band1_Statistics_Min, 2);
            double surfMaxValue = Math.Round(surface.Metadata.Band1_Statistics_Max, 2);

            if (knowsDomain)
            {
                // The unit suffix follows the domain; time values keep the "Surface depth" key and
                // get "ms".
                switch (surface.Domain)
                {
                    case Domain.Meter:
                        gridData.Add("Surface depth: Min value", surfMinValue.ToString(CultureInfo.InvariantCulture) + " m");
                        gridData.Add("Surface depth: Max value", surfMaxValue.ToString(CultureInfo.InvariantCulture) + " m");
                        break;
                    case Domain.Feet:
                        gridData.Add("Surface depth: Min value", surfMinValue.ToString(CultureInfo.InvariantCulture) + " ft");
                        gridData.Add("Surface depth: Max value", surfMaxValue.ToString(CultureInfo.InvariantCulture) + " ft");
                        break;
                    case Domain.Millisecond:
                        gridData.Add("Surface depth: Min value", surfMinValue.ToString(CultureInfo.InvariantCulture) + " ms");
                        gridData.Add("Surface depth: Max value", surfMaxValue.ToString(CultureInfo.InvariantCulture) + " ms");
                        break;
                    // Reached by named domains other than the three handled above; these values
                    // are shown without a unit.
                    default:
                        gridData.Add("Surface depth: Min value", surfMinValue.ToString(CultureInfo.InvariantCulture));
                        gridData.Add("Surface depth: Max value", surfMaxValue.ToString(CultureInfo.InvariantCulture));
                        break;
                }
            }
            else
            {
                // For an unknown or undefined domain the values are shown without a unit.
                gridData.Add("Surface depth: Min value", surfMinValue.ToString(CultureInfo.InvariantCulture));
                gridData.Add("Surface depth: Max value", surfMaxValue.ToString(CultureInfo.InvariantCulture));
            }

            return new SerializableTextListTabViewModel("General", gridData);
        }

        private static SerializableTextListTabViewModel GetFileConversionInfoViewModelSurface(ISurface surfaceDto)
        {
            var gridData = new Dictionary<string, string>();

            // A null driver string is shown as "Unknown".
            if (surfaceDto.Metadata.Driver == null)
                gridData.Add("File type", "Unknown");
            else
                gridData.Add("File type", surfaceDto.Metadata.Driver);


            // Unlike Origin, the corner strings have no null fallback: CornerCoordinates and each
            // corner must be present as "x,y", or this throws. Values are truncated to integers
            // the same way as the origin.
            var cornerUpLeftX = (int)Convert.ToDouble(surfaceDto.Metadata.CornerCoordinates.UpperLeft.Split(',')[0], CultureInfo.InvariantCulture);
            var cornerUpLeftY = (int)Convert.ToDouble(surfaceDto.Metadata.CornerCoordinates.UpperLeft.Split(',')[1], CultureInfo.InvariantCulture);
            var cornerLowLeftX = (int)Convert.ToDouble(surfaceDto.Metadata.CornerCoordinates.LowerLeft.Split(',')[0], CultureInfo.InvariantCulture);
            var cornerLowLeftY = (int)Convert.ToDouble(surfaceDto.Metadata.CornerCoordinates.LowerLeft.Split(',')[1], CultureInfo.InvariantCulture);
            var cornerUpRightX = (int)Convert.ToDouble(surfaceDto.Metadata.CornerCoordinates.UpperRight.Split(',')[0], CultureInfo.InvariantCulture);
            var cornerUpRightY = (int)Convert.ToDouble(surfaceDto.Metadata.CornerCoordinates.UpperRight.Split(',')[1], CultureInfo.InvariantCulture);
            var cornerLowRightX = (int)Convert.ToDouble(surfaceDto.Metadata.CornerCoordinates.LowerRight.Split(',')[0], CultureInfo.InvariantCulture);
            var cornerLowRightY = (int)Convert.ToDouble(surfaceDto.Metadata.CornerCoordinates.LowerRight.Split(',')[1], CultureInfo.InvariantCulture);
            var cornerCenterX = (int)Convert.ToDouble(surfaceDto.Metadata.CornerCoordinates.Center.Split(',')[0], CultureInfo.InvariantCulture);
            var cornerCenterY = (int)Convert.ToDouble(surfaceDto.Metadata.CornerCoordinates.Center.Split(',')[1], CultureInfo.InvariantCulture);

            // These keys carry the label set in CreateInfoPanelData, e.g. "Corner coordinates
            // (UTM): Upper left".
            gridData.Add("Corner coordinates (" + _coordinateType + "): Upper left", cornerUpLeftX + ", " + cornerUpLeftY);
            gridData.Add("Corner coordinates (" + _coordinateType + "): Lower left", cornerLowLeftX + ", " + cornerLowLeftY);
            gridData.Add("Corner coordinates (" + _coordinateType + "): Upper right", cornerUpRightX + ", " + cornerUpRightY);
            gridData.Add("Corner coordinates (" + _coordinateType + "): Lower right", cornerLowRightX + ", " + cornerLowRightY);
            gridData.Add("Corner coordinates (" + _coordinateType + "): Center", cornerCenterX + ", " + cornerCenterY);

            return new SerializableTextListTabViewModel("Coordinate Info", gridData);
        }
    }
}
