/*
 * Maps LogType values to short names and to the plot item and input types shown for them, and
 * guesses a log's type from a file name. GetLogTypeByFile first checks the extension against las,
 * csv and dev. GetLogType then searches the lowercased text for each type's short name in a fixed
 * order, so Name doubles as the detection key. The FileData and ILogInfo overloads just forward a
 * type and a name to the LogType-based methods.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Dorvorio.Models.WellLogs
{
    public static class PlotDataExtensions
    {
        /// <summary>
        /// Each known type maps to an upper-case short name. None logs an error and returns an
        /// empty string, and any value outside the listed cases throws.
        /// </summary>
        public static string Name(this LogType type)
        {
            switch (type)
            {
                case LogType.Cpi:
                    return "CPI";
                case LogType.Xrf:
                    return "XRF";
                case LogType.Xrd:
                    return "XRD";
                case LogType.QemScan:
                    return "QEMSCAN";
                case LogType.SpecCam:
                    return "SPECCAM";
                case LogType.Toc:
                    return "TOC";
                case LogType.Rgb:
                    return "RGB";
                case LogType.CompositeLog:
                    return "COMP";
                case LogType.None:
                    Debug.LogError("LogType.None");
                    return string.Empty;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        /// <summary>
        /// Extensions are stored without the dot, which the check adds.
        /// </summary>
        private static readonly string[] SupportedLogFileTypes = new[]
        {
            "las",
            "csv",
            "dev",
        };
        
        /// <summary>
        /// Case-insensitive suffix test: Well_A.LAS lowers to well_a.las, which ends with .las and
        /// passes, while data.csv.bak fails. A null name throws at ToLower.
        /// </summary>
        public static bool IsSupportedLogFileType(string file)
        {
            string lower = file.ToLower();
            foreach (var supportedLogFileType in SupportedLogFileTypes)
            {
                if (lower.EndsWith("." + supportedLogFileType))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// An unsupported extension returns None before any name search.
        /// </summary>
        public static LogType GetLogTypeByFile(this string fileName)
        {
            if (!IsSupportedLogFileType(fileName))
            {
                return LogType.None;
            }

            return GetLogType(fileName);
        }

        /// <summary>
        /// The first short name found anywhere in the text wins, checked in the order cpi, xrf,
        /// xrd, qemscan, speccam, toc, rgb. For example, well_xrf_xrd.csv returns Xrf. CompositeLog
        /// is never returned because comp is not searched for.
        /// </summary>
        public static LogType GetLogType(string text)
        {
            string lower = text.ToLower();

            if (lower.Contains(LogType.Cpi.Name().ToLower()))
            {
                return LogType.Cpi;
            }

            if (lower.Contains(LogType.Xrf.Name().ToLower()))
            {
                return LogType.Xrf;
            }

            if (lower.Contains(LogType.Xrd.Name().ToLower()))
            {
                return LogType.Xrd;
            }
            
            if (lower.Contains(LogType.QemScan.Name().ToLower()))
            {
                return LogType.QemScan;
            }

            if (lower.Contains(LogType.SpecCam.Name().ToLower()))
            {
                return LogType.SpecCam;
            }

            if (lower.Contains(LogType.Toc.Name().ToLower()))
            {
                return LogType.Toc;
            }
            
            if (lower.Contains(LogType.Rgb.Name().ToLower()))
            {
                return LogType.Rgb;
            }

            return LogType.None;
        }

        public static PlotItemType[] GetPlotItemTypes(this FileData file) => GetPlotItemTypes(file.Type, file.FileName);
        public static PlotItemType[] GetPlotItemTypes(this Dorvorio.Pres.MapObjects.WellboreData.ILogInfo logInfo) => GetPlotItemTypes(logInfo.Type, logInfo.Name);

        /// <summary>
        /// Xrd and QemScan share the Mineral item, and SpecCam yields an array holding
        /// PlotItemType.None. None or any unlisted type logs an error and returns null, so callers
        /// must handle null.
        /// </summary>
        public static PlotItemType[] GetPlotItemTypes(LogType logType, string fileName)
        {
            switch (logType)
            {
                case LogType.Xrf:
                    return new[]
                    {
                        PlotItemType.TraceElement,
                        PlotItemType.MajorElement,
                        PlotItemType.RatioElement,
                    };
                case LogType.Xrd:
                case LogType.QemScan:
                    return new []
                    {
                        PlotItemType.Mineral,
                    };
                case LogType.Toc:
                    return new[]
                    {
                        PlotItemType.Organic,
                    };
                case LogType.Cpi:
                    return new[]
                    {
                        PlotItemType.Cpi,
                    };
                case LogType.SpecCam:
                    return new[]
                    {
                        PlotItemType.None,
                    };
                case LogType.Rgb:
                    return new[]
                    {
                        PlotItemType.Rgb,
                    };
                case LogType.CompositeLog:
                    return new[]
                    {
                        PlotItemType.Composite,
                    };
                default:
                    Debug.LogError($"Support for {logType} is not implemented");
                    return null;
            }
        }

        public static PlotInputType[] GetPlotInputTypes(this FileData file) => GetPlotInputTypes(file.Type, file.FileName);

        public static PlotInputType[] GetPlotInputTypes(this Dorvorio.Pres.MapObjects.WellboreData.ILogInfo logInfo)
            => GetPlotInputTypes(logInfo.Type, logInfo.Name);

        /// <summary>
        /// Toc reuses the XRD input types, and QemScan picks its inputs from the file name through
        /// QemscanExtensions. None, CompositeLog and any other unlisted type log an error and
        /// return null.
        /// </summary>
        public static PlotInputType[] GetPlotInputTypes(LogType logType, string fileName)
        {
            switch (logType)
            {
                case LogType.Xrf:
                    return CuttingsXrfLog.XrfInputTypes;
                case LogType.Xrd:
                    return CuttingsXrdLog.XrdInputTypes;
                case LogType.QemScan:
                    return QemscanExtensions.GetInputTypes(fileName);
                case LogType.Toc:
                    return CuttingsXrdLog.XrdInputTypes;
                case LogType.Cpi:
                    return new[]
                    {
                        PlotInputType.Cpi,
                    };
                case LogType.SpecCam:
                    // A one-element array holding the enum's default, zero value.
                    return new PlotInputType[1];
                case LogType.Rgb:
                    return new[] {PlotInputType.SingleValue};
                default:
                    Debug.LogError($"Support for {logType} is not implemented");
                    return null;
            }
        }
    }
}
