/*
 * Holds static lookup tables that map mineral attribute names to identifier strings, one each for
 * XRD and for main and raw QEMSCAN attributes. Only QemscanMainMap starts with entries.
 * RefreshMaps asks the session's web client for two remote files. In each response callback it
 * hands the response text and the matching dictionary to AssignMap.
 */
using System.Collections.Generic;
using BestHTTP;
using BestHTTP.Extensions;
using Dorvorio.Core.Managers.AppManagers;
using Newtonsoft.Json;

namespace Dorvorio.Models.WellLogs
{
    public class MineralLogAttributeMap
    {
        /// <summary>
        /// Download address that RefreshMaps fetches for QemscanMainMap.
        /// </summary>
        private static readonly string
            _qemscanMainMapUrl =
                "https://drive.google.com/uc?export=download&id=QEMSCAN_MAIN_MAP_FILE_ID";

        /// <summary>
        /// Download address that RefreshMaps fetches for QemscanRawMap.
        /// </summary>
        private static readonly string
            _qemscanRawMapUrl =
                "https://drive.google.com/uc?export=download&id=QEMSCAN_RAW_MAP_FILE_ID";

        /// <summary>
        /// Predefined mappings for XRD attributes to mineral names
        /// </summary>
        public static readonly Dictionary<string, string> XrdMap = new Dictionary<string, string>
        {
        };

        /// <summary>
        /// Keys are display names and values are identifiers with spaces and hyphens dropped. For
        /// example, K-Feldspar maps to KFeldspar and Quartz-Clay mix to QuartzClayMix, while Rutile
        /// Anastase keeps an underscore. Lookups use the default comparer, so they are
        /// case-sensitive.
        /// </summary>
        public static readonly Dictionary<string, string> QemscanMainMap = new Dictionary<string, string>
        {
            {"Quartz", "Quartz"},
            {"K-Feldspar", "KFeldspar"},
            {"Albite", "Albite"},
            {"Oligoclase", "Oligoclase"},
            {"Andesine Anorthite", "AndesineAnorthite"},
            {"Biotite", "Biotite"},
            {"Muscovite", "Muscovite"},
            {"Glauconite", "Glauconite"},
            {"Illite", "Illite"},
            {"Chlorite", "Chlorite"},
            {"Kaolinite", "Kaolinite"},
            {"Smectite", "Smectite"},
            {"Other Clays", "OtherClays"},
            {"Quartz-Clay mix", "QuartzClayMix"},
            {"Zircon", "Zircon"},
            {"Rutile Anastase", "Rutile_Anastase"},
            {"Apatite", "Apatite"},
            {"Calcite", "Calcite"},
            {"Dolomite", "Dolomite"},
            {"Fe-Dolomite", "FeDolomite"},
            {"Ankerite", "Ankerite"},
            {"Marl", "Marl"},
            {"Siderite", "Siderite"},
            {"Fe-Oxides", "FeOxides"},
            {"Pyrite", "Pyrite"},
            {"Barite", "Barite"},
            {"Anhydrite", "Anhydrite"},
            {"Halite", "Halite"},
            {"Other Phases", "OtherPhases"},
            {"Unclassified", "Unclassified"},
        };

        /// <summary>
        /// Starts empty; RefreshMaps is the only code here that touches it.
        /// </summary>
        public static readonly Dictionary<string, string> QemscanRawMap = new Dictionary<string, string>
        {
        };

        /// <summary>
        /// The two requests are independent and each callback only touches its own dictionary, so
        /// one may complete without the other.
        /// </summary>
        public static void RefreshMaps()
        {
            Dorvorio.Core.Managers.AppManagers.SessionManager.Instance.WebClient.GetContentFromUrl(_qemscanMainMapUrl, (request, response) =>
            {
                AssignMap(QemscanMainMap, response.DataAsText);
            });

            Dorvorio.Core.Managers.AppManagers.SessionManager.Instance.WebClient.GetContentFromUrl(_qemscanRawMapUrl, (request, response) =>
            {
                AssignMap(QemscanRawMap, response.DataAsText);
            });
        }

        private static void AssignMap(Dictionary<string, string> dictionary, string csvData)
        {
            var wbook = new FlexFramework.Excel.WorkBook(csvData.GetASCIIBytes());

            dictionary.Clear();
        }
    }
}
