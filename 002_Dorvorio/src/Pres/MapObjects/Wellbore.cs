/*
 * Builds a point map object for a well from a GeoJSON feature, reading type, status, hydrocarbon
 * type, total depth and plot symbol from its properties in the constructor. "Type", "TD" and
 * "PlotSymbol" are read directly, so a missing key or an unparsable TD throws during construction,
 * while "Status" and "HcType" fall back to "Not Set". The well path, CPI log and sprite are
 * created on first access and then reused. The Lanmedex, cuttings photo and metadata collections
 * are created eagerly. Entering the inspect view hands this wellbore to the camera manager's well
 * view.
 */
using System;
using System.Collections.Generic;
using GeoJSON.Net.Feature;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Pres.MapObjects.Utils;
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects
{
    public class Wellbore : AbstractPointMapObject
    {
        private WellboreData.Wellpath _wellpath;
        public readonly LanmedexDataCollection LanmedexData;
        public readonly CuttingsPhotos CuttingsPhotos;
        private CpiLog _cpiLog;

        public override DataType DataType => DataType.Wellbore;
        WellboreType WellboreType { get; }
        string HcType { get; }
        WellboreStatus Status { get; }
        public double TD { get; }
        /// <summary>
        /// Created on first read by null-coalescing assignment and kept for the life of this
        /// wellbore.
        /// </summary>
        public Wellpath Wellpath => _wellpath ??= new WellboreData.Wellpath(this);
        public CpiLog CpiLog => _cpiLog ??= new CpiLog(this);
        public WellMetadataCollection WellMetadataCollection { get; }
        private readonly int _symbolNumber;
        private Sprite _sprite = null;
        /// <summary>
        /// Looked up from the wells manager by symbol number on first read; if the lookup returns
        /// null, ??= stores nothing and the next read asks again.
        /// </summary>
        public override Sprite Sprite => _sprite ??= _wellMan.WellSprite(_symbolNumber);
        public override float IconSizeReference => 1f;

        private readonly IWellsManager _wellMan;

        public Wellbore(Feature wellbore, SubLayer layer) : base(wellbore, layer)
        {
            _wellMan = DataManagerFactory.GetWellsManager();

            var typeName = wellbore.Properties["Type"].ToString();
            WellboreType = GetWellboreType(typeName);

            var statusName = wellbore.GetPropertyIfExists("Status", "Not Set");
            Status = GetWellboreStatus(statusName);
            
            HcType = wellbore.GetPropertyIfExists("HcType", "Not Set");
            
            string tdString = wellbore.Properties["TD"].ToString();
            // double.Parse follows the current culture's number format and throws on text it can't
            // read, which aborts construction.
            TD = double.Parse(tdString);
            
            var plotSymbol = wellbore.Properties["PlotSymbol"].ToString();
            // Only the number is kept here; Sprite turns it into an image when first read.
            _symbolNumber = plotSymbol.ParseInt();

            LanmedexData = new LanmedexDataCollection(this);
            CuttingsPhotos = new CuttingsPhotos(this);
            // Name and ContentId come from the base constructor, which has already run when this
            // body executes.
            WellMetadataCollection = new WellMetadataCollection(Name, ContentId);

            // Deferred: the camera call runs only when the inspect view is entered, not during
            // construction.
            EnterInspectView = () =>
            {
                CameraManager.Instance.OpenWellView(this);
            };
        }

        /// <summary>
        /// Matches exact upper-case names only; any other text, e.g. "Exploration" in mixed case,
        /// maps to Unclassified.
        /// </summary>
        private static WellboreType GetWellboreType(string typeName)
        {
            switch (typeName)
            {
                case "EXPLORATION":
                    return WellboreType.Exploration;
                case "DEVELOPMENT":
                    return WellboreType.Development;
                case "OTHER":
                    return WellboreType.Other;
                default:
                    return WellboreType.Unclassified;
            }
        }

        /// <summary>
        /// Cache for GetWellboreStatus; the separate flag, not HasValue, marks it as filled.
        /// </summary>
        WellboreStatus? _statusCache;
        bool _isStatusCacheSet;

        WellboreStatus GetWellboreStatus(string statusName)
        {
            // After the first call the argument is ignored, so every later call returns the status
            // worked out from the first name.
            if (_isStatusCacheSet)
            {
                return _statusCache.GetValueOrDefault();
            }

            _statusCache = StaticGetWellboreStatus(statusName);
            _isStatusCacheSet = true;
            return _statusCache.GetValueOrDefault();
        }

        /// <summary>
        /// Exact matches only: "P&amp;A" maps to PAndA, while the constructor's "Not Set" fallback
        /// or any unknown text maps to NotSet.
        /// </summary>
        static WellboreStatus StaticGetWellboreStatus(string statusName)
        {
            switch (statusName)
            {
                case "DRILLING":
                    return WellboreStatus.Drilling;
                case "JUNKED":
                    return WellboreStatus.Junked;
                case "P&A":
                    return WellboreStatus.PAndA;
                case "ONLINE OPERATIONAL":
                    return WellboreStatus.OnlineOperational;
                default:
                    return WellboreStatus.NotSet;
            }
        }
    }
}
