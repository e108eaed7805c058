/*
 * Extension methods that give display names, theme sprites, geometry kinds, layer settings and
 * context menu rows for the DataType enum, plus the GeoType and ToolType enums and raw strings.
 * Strings are turned into a DataType in three ways of differing strictness: exact labels
 * (GetDataType), case-insensitive enum names (Parse) and first-matching substrings
 * (TryParseBestFit). GetDataTypeMultiObjectActions fills the shared static _optionsCache, which it
 * clears at the start of each call and copies to a fresh array on return. Its change-layer row
 * asks the permission helpers at the bottom whether the selection's layer may be edited, and those
 * helpers read the permission loader of that layer's data source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import;
using Dorvorio.Pres.MonoBehaviours.UI.Panels;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ProspectPlotPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using UnityEngine;
using GeoType = Dorvorio.Shared.Models.GeoJson.GeoType;
using Dorvorio.Pres.Layers;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapLayers
{
    public static class DataTypeExtensions
    {
        /// <summary>
        /// Cap on wellbores sent to the well view from the multi-object menu. With 12 selected, the
        /// caption becomes "Open in Well view (max 10)" and only the first 10 in the selection's
        /// order are passed.
        /// </summary>
        public const int WellViewMaxCap = 10;
        /// <summary>
        /// Cap on objects sent to the compare panel, applied the same way as WellViewMaxCap: the
        /// caption gains "(max 10)" and Take keeps the first 10.
        /// </summary>
        public const int ComparePanelMaxCap = 10;
        
        

        #region Name

        /// <summary>
        /// Any count other than 1 gives the plural. Both 0 and 5 give "fields", and only 1 gives
        /// "field". With includeRaw the enum member's own name follows in brackets, e.g.
        /// "field [Field]".
        /// </summary>
        public static string Name(this DataType dataType, bool capitalized = false, int count = 1, bool includeRaw = false)
        {
            // Converts the count into the plural flag of the overload below. A negative count also
            // gives the plural.
            var name = Name(dataType, capitalized, count != 1);
            return includeRaw ? $"{name} [{dataType}]" : name;
        }

        /// <summary>
        /// Picks the singular or plural lower-case table. When capitalized is set, it then passes
        /// the result through the Capitalize string extension.
        /// </summary>
        public static string Name(this DataType dataType, bool capitalized, bool plural)
        {
            var name = plural ? dataType.NamePluralLowerCase() : dataType.NameSingleLowerCase();
            if (capitalized)
            {
                name = name.Capitalize();
            }

            return name;
        }

        /// <summary>
        /// Some singular entries are already plural in form. StructuralElement, FaultsBoundary,
        /// PlayOutline and DeepSeaMineral read the same in both tables, so a count of 1 still
        /// yields "structural elements". Any enum member without a case throws
        /// NotImplementedException carrying the member's name, so a new DataType needs a case here
        /// and in the plural table.
        /// </summary>
        private static string NameSingleLowerCase(this DataType dataType)
        {
            switch (dataType)
            {
                case DataType.StructuralElement: return "structural elements";
                case DataType.FaultsBoundary: return "faults and boundaries";
                case DataType.PlayOutline: return "published play outlines";
                case DataType.Prospect: return "prospect";
                case DataType.Surface: return "surface";
                case DataType.Licence: return "licence";
                case DataType.Field: return "field";
                case DataType.Discovery: return "discovery";
                case DataType.Facility: return "facility";
                case DataType.Wellbore: return "wellbore";
                case DataType.Pipeline: return "pipeline";
                case DataType.Company: return "company";
                case DataType.PaleoGeography: return "paleo geography";
                case DataType.Block: return "block";
                case DataType.Quadrant: return "quadrant";
                case DataType.SubArea: return "sub area";
                case DataType.ApaArea: return "apa area";
                case DataType.PowerLine: return "powerline";
                case DataType.ConcessionArea: return "concession area";
                case DataType.StudyArea: return "study area";
                case DataType.SurveyArea: return "survey area";
                case DataType.SurveyLine: return "survey line";
                case DataType.DeepSeaMineral: return "deep sea minerals";
                case DataType.Baa: return "BAA";
                case DataType.Coral: return "coral";
                case DataType.ProspectCandidate: return "prospect candidate";
                case DataType.LeadCandidate: return "lead candidate";
                case DataType.Document: return "document";
                case DataType.ProductionProfile: return "production profile";
                case DataType.Jurisdiction: return "jurisdiction";
                case DataType.OilGasContract: return "oil and gas contract";
                case DataType.NotSet: return "not set";
                default: throw new NotImplementedException(dataType.ToString());
            }
        }

        /// <summary>
        /// Covers the same 32 members as the singular table, so a value that passes one table
        /// passes the other. A member added to only one table throws from the other.
        /// </summary>
        private static string NamePluralLowerCase(this DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Field: return "fields";
                case DataType.Licence: return "licences";
                case DataType.Wellbore: return "wellbores";
                case DataType.Facility: return "facilities";
                case DataType.Company: return "companies";
                case DataType.Discovery: return "discoveries";
                case DataType.Pipeline: return "pipelines";
                case DataType.Prospect: return "prospects";
                case DataType.StructuralElement: return "structural elements";
                case DataType.FaultsBoundary: return "faults and boundaries";
                case DataType.PlayOutline: return "published play outlines";
                case DataType.Surface: return "surfaces";
                case DataType.PaleoGeography: return "paleo geography";
                case DataType.Block: return "blocks";
                case DataType.Quadrant: return "quadrants";
                case DataType.SubArea: return "subareas";
                case DataType.ApaArea: return "apa areas";
                case DataType.PowerLine: return "powerlines";
                case DataType.ConcessionArea: return "concession areas";
                case DataType.StudyArea: return "study areas";
                case DataType.SurveyArea: return "survey areas";
                case DataType.SurveyLine: return "survey lines";
                case DataType.DeepSeaMineral: return "deep sea minerals";
                case DataType.Baa: return "BAA";
                case DataType.NotSet: return "not set";
                case DataType.Coral: return "corals";
                case DataType.ProspectCandidate: return "prospect candidates";
                case DataType.LeadCandidate: return "lead candidates";
                case DataType.Document: return "documents";
                case DataType.ProductionProfile: return "production profiles";
                case DataType.Jurisdiction: return "jurisdictions";
                case DataType.OilGasContract: return "oil and gas contracts";
                default: throw new NotImplementedException(dataType.ToString());
            }
        }

        #endregion

        #region Sprite and type

        /// <summary>
        /// Lower-cases the input and tests substrings in a fixed order, and the first hit wins.
        /// Null becomes empty and falls through to NotSet. "Prospect field outlines" gives Field,
        /// because the field test runs before the prospect test. "Published Play Outlines" gives
        /// PlayOutline through "play". Surface, Company, Document and the candidate types are never
        /// produced.
        /// </summary>
        public static DataType TryParseBestFit(string dataTypeName)
        {
            var typeLower = dataTypeName?.ToLower() ?? string.Empty;
            // Order is significant: "wellbore field data" returns Wellbore. Moving a test changes
            // the result for any text that matches several keys.
            if (typeLower.Contains("wellbore")) return DataType.Wellbore;
            if (typeLower.Contains("facilit")) return DataType.Facility;
            if (typeLower.Contains("field")) return DataType.Field;
            if (typeLower.Contains("discovery")) return DataType.Discovery;
            // "licen" matches both the "licence" and "license" spellings.
            if (typeLower.Contains("licen")) return DataType.Licence;
            if (typeLower.Contains("prospect")) return DataType.Prospect;
            if (typeLower.Contains("play")) return DataType.PlayOutline;
            if (typeLower.Contains("paleo")) return DataType.PaleoGeography;
            if (typeLower.Contains("structural")) return DataType.StructuralElement;
            if (typeLower.Contains("fault")) return DataType.FaultsBoundary;
            if (typeLower.Contains("pipeline")) return DataType.Pipeline;
            if (typeLower.Contains("block")) return DataType.Block;
            if (typeLower.Contains("quadrant")) return DataType.Quadrant;
            // The tests are literal substrings, so "subarea" needs no space, while "apa area",
            // "study area" and the keys after it need exactly one space.
            if (typeLower.Contains("subarea")) return DataType.SubArea;
            if (typeLower.Contains("apa area")) return DataType.ApaArea;
            if (typeLower.Contains("powerline")) return DataType.PowerLine;
            if (typeLower.Contains("concession area")) return DataType.ConcessionArea;
            if (typeLower.Contains("study area")) return DataType.StudyArea;
            if (typeLower.Contains("survey area")) return DataType.SurveyArea;
            if (typeLower.Contains("survey line")) return DataType.SurveyLine;
            if (typeLower.Contains("deep sea mineral")) return DataType.DeepSeaMineral;
            // A three-letter key, so any text containing those letters maps to Baa if no earlier
            // test has matched.
            if (typeLower.Contains("baa")) return DataType.Baa;
            if (typeLower.Contains("coral")) return DataType.Coral;
            //Cannot assume that text containing "company" is actually company sprite
            return DataType.NotSet;
        }

        /// <summary>
        /// Tool names are checked before data types, so "polygon field" gets the polygon icon
        /// rather than the field icon. Anything else goes through TryParseBestFit, and NotSet ends
        /// at the Boulder icon.
        /// </summary>
        public static Sprite TryGetSprite(this string dataTypeName)
        {
            var typeLower = dataTypeName?.ToLower() ?? string.Empty;
            if (typeLower.Contains("poly")) return ApplicationSettings.Theme.UiStyle.UiIcons.Polygon;
            if (typeLower.Contains("ruler")) return ApplicationSettings.Theme.UiStyle.UiIcons.Ruler;
            return TryParseBestFit(dataTypeName).Sprite();
        }

        /// <summary>
        /// Some types share an icon. SurveyLine uses the pipeline icon, the four area types use
        /// SubAreas, ApaArea uses Blocks, and DeepSeaMineral uses PossibleCoral. Members with no
        /// case, such as PaleoGeography, NotSet, the candidates and Document, fall to Boulder, so
        /// unlike the name tables this never throws.
        /// </summary>
        public static Sprite Sprite(this DataType dataType)
        {
            var icons = ApplicationSettings.Theme.UiStyle.DataTypeIcons;
            switch (dataType)
            {
                case DataType.StructuralElement: return icons.StructuralElements;
                case DataType.FaultsBoundary: return icons.FaultsAndBoundaries;
                case DataType.PlayOutline: return icons.PublishedPlayOutlines;
                case DataType.Prospect: return icons.Prospect;

                case DataType.Licence: return icons.Licence;
                case DataType.Field: return icons.Field;
                case DataType.Discovery: return icons.Discovery;
                case DataType.Facility: return icons.MainFacility;
                case DataType.Wellbore: return icons.Wellbore;
                case DataType.Pipeline:
                case DataType.SurveyLine: return icons.Pipeline;
                case DataType.Surface: return icons.GeoSurface;
                case DataType.Company: return icons.Company;
                case DataType.Block: return icons.Blocks;
                case DataType.Quadrant: return icons.Quadrants;
                case DataType.SubArea:
                case DataType.ConcessionArea:
                case DataType.StudyArea:
                case DataType.SurveyArea: return icons.SubAreas;
                case DataType.ApaArea: return icons.Blocks;
                case DataType.PowerLine: return icons.PowerLine;

                case DataType.DeepSeaMineral: return icons.PossibleCoral;
                case DataType.Baa: return icons.BAA;
                case DataType.Coral: return icons.Coral;

                default: return icons.Boulder;
            }
        }

        /// <summary>
        /// Only Polygon and LinearRuler have their own icons. Every other tool gets the data-type
        /// Boulder icon.
        /// </summary>
        public static Sprite Sprite(this ToolType toolType)
        {
            var icons = ApplicationSettings.Theme.UiStyle;
            switch (toolType)
            {
                case ToolType.Polygon: return icons.UiIcons.Polygon;
                case ToolType.LinearRuler: return icons.UiIcons.Ruler;
                default: return icons.DataTypeIcons.Boulder;
            }
        }

        /// <summary>
        /// Point, Line and Polygon map to their own UI icons. None and any other value get the
        /// circle icon.
        /// </summary>
        public static Sprite Sprite(this GeoType geoType)
        {
            var icons = ApplicationSettings.Theme.UiStyle.UiIcons;
            switch (geoType)
            {
                case Dorvorio.Shared.Models.GeoJson.GeoType.Point: return icons.Point;
                case Dorvorio.Shared.Models.GeoJson.GeoType.Line: return icons.Line;
                case Dorvorio.Shared.Models.GeoJson.GeoType.Polygon: return icons.Polygon;
                default: return icons.Circle;
            }
        }

        #endregion

        /// <summary>
        /// Exact, case-sensitive match against enum names and several display labels, so "field" in
        /// lower case is not matched. Unmatched text, including null, which a string switch sends
        /// to default, logs an error and returns NotSet. "PaleoGeography" and "NotSet" have no
        /// case, so they take that error path too.
        /// </summary>
        public static DataType GetDataType(this string dataTypeString)
        {
            switch (dataTypeString)
            {
                case "Field":
                    return DataType.Field;
                case "Licence":
                    return DataType.Licence;
                case "Wellbore":
                    return DataType.Wellbore;
                case "Facility":
                    return DataType.Facility;
                case "Discovery":
                    return DataType.Discovery;
                case "Pipeline":
                    return DataType.Pipeline;
                case "Prospect":
                    return DataType.Prospect;
                case "StructuralElement":
                case "Structural Elements":
                    return DataType.StructuralElement;
                case "Faults and Boundaries":
                case "FaultsBoundary":
                    return DataType.FaultsBoundary;
                case "PlayOutline":
                case "Published Play Outlines":
                case "PublishedPlayOutlines":
                    return DataType.PlayOutline;
                case "Surface":
                case "Geological Surface":
                    return DataType.Surface;
                case "Company":
                    return DataType.Company;
                case "Block":
                    return DataType.Block;
                case "Quadrant":
                    return DataType.Quadrant;
                case "SubArea":
                    return DataType.SubArea;
                // All the application-area spellings map to Licence, while only the exact name
                // "ApaArea" gives DataType.ApaArea.
                case "Apa Application Area":
                case "Application Areas":
                case "ApplicationArea":
                case "Application Area":
                case "Application":
                    return DataType.Licence;
                case "ApaArea":
                    return DataType.ApaArea;
                case "PowerLine":
                    return DataType.PowerLine;
                case "ConcessionArea":
                    return DataType.ConcessionArea;
                case "StudyArea":
                    return DataType.StudyArea;
                case "SurveyArea":
                    return DataType.SurveyArea;
                case "SurveyLine":
                    return DataType.SurveyLine;
                case "DeepSeaMineral":
                    return DataType.DeepSeaMineral;
                case "Baa":
                    return DataType.Baa;
                case "Coral":
                    return DataType.Coral;
                case "ProspectCandidate":
                    return DataType.ProspectCandidate;
                case "LeadCandidate":
                    return DataType.LeadCandidate;
                case "Document":
                    return DataType.Document;
                case "ProductionProfile":
                    return DataType.ProductionProfile;
                case "Jurisdiction":
                    return DataType.Jurisdiction;
                case "OilGasContract":
                    return DataType.OilGasContract;
                default:
                    // Logs and returns NotSet rather than throwing, so callers must handle NotSet
                    // as the failure value.
                    Debug.LogError($"DataType {dataTypeString} out of range");
                    return DataType.NotSet;
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for any type not listed. NotSet gives GeoType.None
        /// rather than throwing.
        /// </summary>
        public static GeoType GeoType(this DataType dataType)
        {
            // Grouped by geometry kind. Feeding the result to AvailableSettings gives the matching
            // LayerSettingsModel, e.g. Wellbore becomes Point and then LayerSettingsModel.Point.
            switch (dataType)
            {
                // points
                case DataType.Facility:
                case DataType.Wellbore:
                case DataType.Company:
                case DataType.DeepSeaMineral:
                case DataType.Coral:
                    return Dorvorio.Shared.Models.GeoJson.GeoType.Point;

                // polygons
                case DataType.StructuralElement:
                case DataType.PlayOutline:
                case DataType.Prospect:
                case DataType.Surface:
                case DataType.Licence:
                case DataType.Field:
                case DataType.Discovery:
                case DataType.PaleoGeography:
                case DataType.Block:
                case DataType.Quadrant:
                case DataType.SubArea:
                case DataType.ApaArea:
                case DataType.ConcessionArea:
                case DataType.StudyArea:
                case DataType.SurveyArea:
                case DataType.Baa:
                case DataType.ProspectCandidate:
                case DataType.LeadCandidate:
                case DataType.Jurisdiction:
                case DataType.OilGasContract:
                    return Dorvorio.Shared.Models.GeoJson.GeoType.Polygon;

                // lines
                case DataType.FaultsBoundary:
                case DataType.Pipeline:
                case DataType.PowerLine:
                case DataType.SurveyLine:
                    return Dorvorio.Shared.Models.GeoJson.GeoType.Line;

                // unable to determine
                case DataType.NotSet:
                // These types have no map geometry, so AvailableSettings later turns them into
                // LayerSettingsModel.None.
                case DataType.Document:
                case DataType.ProductionProfile:
                    return Dorvorio.Shared.Models.GeoJson.GeoType.None;

                default:
                    throw new ArgumentOutOfRangeException(nameof(dataType), dataType, null);
            }
        }

        /// <summary>
        /// Maps a geometry kind to its layer settings model. None, and any value without a case,
        /// gives LayerSettingsModel.None instead of throwing.
        /// </summary>
        public static LayerSettingsModel AvailableSettings(this GeoType geoType)
        {
            switch (geoType)
            {
                case Dorvorio.Shared.Models.GeoJson.GeoType.Point: return LayerSettingsModel.Point;
                case Dorvorio.Shared.Models.GeoJson.GeoType.Line: return LayerSettingsModel.Line;
                case Dorvorio.Shared.Models.GeoJson.GeoType.Polygon: return LayerSettingsModel.Polygon;
                default: return LayerSettingsModel.None;
            }
        }

        /// <summary>
        /// Builds the context menu for a selection of one data type, in a fixed row order: two
        /// exports, then the Wellbore or Prospect extras, compare, change layer, and save to cloud
        /// for NotSet. For example, 12 wellbores give 6 rows, with "(max 10)" on both the well view
        /// and compare captions. The actions are lambdas that run only when a row is picked.
        /// </summary>
        public static IMenuRow[] GetDataTypeMultiObjectActions(this DataType dataType, IEnumerable<MapObject> mapObjects)
        {
            // The list is static and shared, so it is cleared before each build. The returned
            // array is a separate copy.
            _optionsCache.Clear();
            var style = ApplicationSettings.Theme.UiStyle;
            // The sequence is materialized once, so the length checks and all later actions see
            // the same snapshot. An input that is already an array is used as is.
            var enumerable = mapObjects as MapObject[] ?? mapObjects.ToArray();
            _optionsCache.Add(new LabeledAction("Export as Shapefile", style.UiIcons.Export,
                () => { Singleton<ContentManager>.Instance.ExportMapObjectsAsShapefileApi(enumerable.ToList(), $"{dataType}_export"); }));
            _optionsCache.Add(new LabeledAction("Export as GeoJson file", style.UiIcons.Export,
                () => { Singleton<ContentManager>.Instance.ExportMapObjectsAsGeoJsonFileApi(enumerable.ToList(), $"{dataType}_export"); }));
            if (dataType == DataType.Wellbore)
            {
                var wellViewCaption = "Open in Well view";
                if (enumerable.Length > WellViewMaxCap)
                    wellViewCaption += $" (max {WellViewMaxCap})";
                _optionsCache.Add(new LabeledAction(wellViewCaption, style.DataTypeIcons.Wellbore,
                    () => { CameraManager.Instance.OpenWellView(enumerable.Take(WellViewMaxCap).Cast<Wellbore>().ToArray()); }));
                var graphCaption = "Open Zone attributes";
                _optionsCache.Add(new LabeledAction(graphCaption, style.UiIcons.Graphs,
                    () =>
                    {
                        // The panel is opened before InitData is called. It receives the original
                        // mapObjects sequence, not the snapshot array.
                        MainPanels.SetOpen<GraphPanel>(true);
                        MainPanels.GetPanel<GraphPanel>().InitData(mapObjects, true);
                    }));
            }

            if (dataType == DataType.Prospect)
            {
                var graphCaption = "Open Prospect plotting";
                _optionsCache.Add(new LabeledAction(graphCaption, style.UiIcons.Graphs,
                    () =>
                    {
                        MainPanels.SetOpen<ProspectPlotPanel>(true);
                        MainPanels.GetPanel<ProspectPlotPanel>().InitData(mapObjects, true);
                    }));
            }

            // Compare is offered for every typed selection and never for NotSet.
            if (dataType != DataType.NotSet)
            {
                var infoCaption = "Compare Info Panels";
                if (enumerable.Length > ComparePanelMaxCap)
                    infoCaption += $" (max {ComparePanelMaxCap})";
                _optionsCache.Add(new LabeledAction(infoCaption, style.UiIcons.Info, () => ComparePanel.Create(enumerable.Take(ComparePanelMaxCap).ToArray())));
            }

            var popups = UiManager.Instance.Canvases.MainCanvas.PopupsContainer;
            // The SubMenu takes the popup getter plus an init callback that runs when the popup is
            // shown. The callback maps each object's ContentId to its layer's ContentId.
            _optionsCache.Add(new SubMenu("Change to layer", style.UiIcons.ChangeLayer, popups.GetPopup<ChangeObjectLayerPopup>,
                popup =>
                {
                    // The as cast yields null for any other popup type. The dictionary is then
                    // still built, but InitMultiple is skipped.
                    var changeLayer = popup as ChangeObjectLayerPopup;
                    var objectLayerDictionary = new Dictionary<Guid, Guid>();
                    foreach (var mo in enumerable)
                    {
                        // Dictionary.Add throws ArgumentException on a repeated ContentId, so the
                        // selection must hold distinct objects.
                        objectLayerDictionary.Add(mo.ContentId, mo.Layer.ContentId);
                    }

                    // Permission is judged from the first object's layer alone, with admin or
                    // write access counting. An empty selection makes enumerable[0] throw when the
                    // callback runs.
                    if (changeLayer != null) changeLayer.InitMultiple(dataType, objectLayerDictionary, IsUserPermittedToEditLayerSettings(enumerable[0]));
                }));

            // Only untyped selections, such as geometry with no data type, get Save to cloud. The
            // Prospect case adds nothing more here.
            switch (dataType)
            {
                case DataType.NotSet:
                    _optionsCache.Add(new LabeledAction("Save to cloud", style.UiIcons.SaveToCloud, () => { UiManager.Instance.Canvases.MainCanvas.ModalsContainer.GetModal<ImportModal>().ShapeImport.OpenAndInitGeometryImport(enumerable); }));
                    break;
                case DataType.Prospect:
                    break;
            }

            return _optionsCache.ToArray();
        }

        /// <summary>
        /// Builds a new array on each access, so callers may change it freely. It lists 22 types
        /// and leaves out NotSet, SurveyArea, SurveyLine, DeepSeaMineral, the candidates, Document,
        /// ProductionProfile, Jurisdiction and OilGasContract.
        /// </summary>
        public static DataType[] All => new[]
        {
            DataType.StructuralElement,
            DataType.FaultsBoundary,
            DataType.PlayOutline,
            DataType.Prospect,
            DataType.Surface,
            DataType.Licence,
            DataType.Field,
            DataType.Discovery,
            DataType.Facility,
            DataType.Wellbore,
            DataType.Pipeline,
            DataType.Company,
            DataType.PaleoGeography,
            DataType.Block,
            DataType.Quadrant,
            DataType.SubArea,
            DataType.ApaArea,
            DataType.PowerLine,
            DataType.ConcessionArea,
            DataType.StudyArea,
            DataType.Baa,
            DataType.Coral
        };

        /// <summary>
        /// Scratch list that GetDataTypeMultiObjectActions clears and refills on each call. Only
        /// the copy made by ToArray leaves this class.
        /// </summary>
        private static readonly List<IMenuRow> _optionsCache = new List<IMenuRow>();

        /// <summary>
        /// The datatypes shown in the filter panel
        /// </summary>
        public static DataType[] VisualizableDataTypes => new[]
        {
            DataType.Wellbore,
            DataType.Facility,
            DataType.Field,
            DataType.Discovery,
            DataType.Licence,
            DataType.PlayOutline,
            DataType.Prospect,
            DataType.Surface,
            DataType.PaleoGeography,
            DataType.Pipeline,
            DataType.StructuralElement,
            DataType.FaultsBoundary,
            DataType.Block,
            DataType.Quadrant,
            DataType.SubArea,
            DataType.ApaArea,
            DataType.PowerLine,
            DataType.ConcessionArea,
            DataType.StudyArea,
            DataType.Baa,
            DataType.Coral
        };

        /// <summary>
        /// Case-insensitive enum-name parse, so "wellbore" gives Wellbore. Null or unknown text
        /// gives NotSet. Enum.TryParse also accepts digit strings and comma-joined names, and it
        /// does not check that a numeric value is a defined member.
        /// </summary>
        public static DataType Parse(string dataTypeString)
        {
            if (dataTypeString != string.Empty && Enum.TryParse(dataTypeString, true, out DataType dataType))
            {
                return dataType;
            }

            return DataType.NotSet;
        }

        /// <summary>
        /// Parses the same way as Parse, but an empty or unknown string falls back to
        /// DataKind.Visualizable instead of NotSet.
        /// </summary>
        public static DataKind ParseKind(string dataKindString)
        {
            if (dataKindString != string.Empty && Enum.TryParse(dataKindString, true, out DataKind dataKind))
            {
                return dataKind;
            }

            return DataKind.Visualizable;
        }

        /// <summary>
        /// Groups objects by DataType with one filtered pass over the array per distinct type.
        /// [Wellbore A, Field B, Wellbore C] gives Wellbore→[A, C] and Field→[B], and each group
        /// keeps the input order. An empty input gives an empty dictionary.
        /// </summary>
        public static Dictionary<DataType, IMapObjectIdentifier[]> GetDataTypeSorted(this IEnumerable<IMapObjectIdentifier> mapObjects)
        {
            var dataTypeSorted = new Dictionary<DataType, IMapObjectIdentifier[]>();
            var mapObjectsArray = mapObjects as IMapObjectIdentifier[] ?? mapObjects.ToArray();
            foreach (var dataType in mapObjectsArray.Select(m => m.DataType).Distinct())
            {
                dataTypeSorted.Add(dataType, mapObjectsArray.Where(m => m.DataType == dataType).ToArray());
            }

            return dataTypeSorted;
        }
        
        /// <summary>
        /// Two wrappers over the check below. For layer settings, admin or write access is enough;
        /// for editing a map object, only write access counts.
        /// </summary>
        internal static bool IsUserPermittedToEditLayerSettings(MapObject mapObject) => IsUserPermittedToEditLayerSettings(mapObject, true);
        internal static bool IsUserPermittedToEditMapObject(MapObject mapObject) => IsUserPermittedToEditLayerSettings(mapObject, false);
        internal static bool IsUserPermittedToEditLayerSettings(MapObject mapObject, bool adminOnly)
        {
            // The ?. only guards the data source lookup; Layer, Parent and Content must be
            // non-null or this throws. With no data source or no loader the answer is true, while
            // a loader whose permissions are not yet loaded gives false.
            var permissionLoader = mapObject.Layer.Parent.Content.GetDataSource()?.PermissionLoader;
            if (permissionLoader == null)
                return true;
            if (!permissionLoader.HasPermissionsLoaded)
                return false;
            // With adminOnly true, an admin without write access still passes. With adminOnly
            // false, only CanWrite decides.
            return (adminOnly && permissionLoader.Permissions.IsAdmin) || permissionLoader.Permissions.CanWrite;
        }
    }
}
