/*
 * Identifies a loaded log file by log type, file name and source, with value equality over all
 * three.
 */
using System;

namespace Dorvorio.Models.WellLogs
{
    public struct FileData : IEquatable<FileData>
    {
        public LogType Type { get; set; }
        public string FileName { get; set; }
        public string Source { get; set; }
        public FileData(LogType logType, string fileName, string source)
        {
            Type = logType;
            FileName = fileName;
            Source = source;
        }

        public bool Equals(FileData other)
        {
            // Strings compare ordinally by value, so a null name and an empty name are not equal.
            return Type == other.Type && FileName == other.FileName && Source == other.Source;
        }

        public override bool Equals(object obj)
        {
            return obj is FileData other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 and XOR-ing mixes the fields, and null strings contribute 0.
                // Inside unchecked, overflow wraps instead of throwing.
                var hashCode = (int)Type;
                hashCode = (hashCode * 397) ^ (FileName != null ? FileName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Source != null ? Source.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            // Source is left out, so two unequal values can print the same text.
            return $"{Type}: {FileName}";
        }
    }
}
