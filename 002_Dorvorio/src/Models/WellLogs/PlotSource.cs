/*
 * Names what a plot draws from: a file (FileData), the item type read from it, and the input kind
 * used to pick items. Equality and hashing use only the file and the item type. Sources that
 * differ only in InputType therefore count as one dictionary key.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;

namespace Dorvorio.Models.WellLogs
{
    public struct PlotSource : IEquatable<PlotSource>
    {
        public readonly FileData FileData;
        public readonly PlotItemType ItemType;
        public readonly PlotInputType InputType;
        public PlotSource(LogType logType, string name, string source, PlotItemType plotItemType, PlotInputType inputType) :
            this(new FileData(logType, name, source), plotItemType, inputType)
        {
        }

        public PlotSource(FileData fileData, PlotItemType plotItemType, PlotInputType inputType)
        {
            FileData = fileData;
            ItemType = plotItemType;
            InputType = inputType;
        }

        public bool Equals(PlotSource other)
        {
            return FileData.Equals(other.FileData) && ItemType == other.ItemType;
        }

        public override bool Equals(object obj)
        {
            return obj is PlotSource other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // InputType is left out here as well, which keeps the hash consistent with Equals.
                return (FileData.GetHashCode() * 397) ^ (int)ItemType;
            }
        }

        public override string ToString()
        {
            return $"{ItemType}: {FileData}";
        }

        /// <summary>
        /// True for LogType.None with empty name and source and ItemType None, whatever the
        /// InputType. default(PlotSource) has null strings, so it does not count as empty.
        /// </summary>
        public bool IsEmpty => Equals(Empty);

        public static PlotSource Empty =>
            new PlotSource(LogType.None, string.Empty, string.Empty, PlotItemType.None, PlotInputType.None);

        public static string[] FormatWelltopSources(IEnumerable<PlotSource> sources, bool useParentType = false)
        {
            // Each entry is the short source name, a space, then the item type's name, or its
            // parent type's name when useParentType is set.
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(sources, source =>
            {
                var name = FormatSourceShort(source);
                if (useParentType)
                {
                    name += " " + Models.NOD.Wells.MetaDataExtensions.GetParentType(source.ItemType).Name();
                }
                else
                {
                    name += " " + source.ItemType.Name();
                }

                return name;
            }));
        }
        public static string FormatSourceShort(PlotSource source)
        {
            // Shortens the long directorate name to "NPD" and leaves other sources unchanged. A
            // null Source throws.
            return source.FileData.Source.Replace("Norwegian Petroleum Directorate", "NPD");
        }
    }
}
