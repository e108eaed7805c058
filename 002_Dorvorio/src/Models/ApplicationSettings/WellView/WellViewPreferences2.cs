using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MapObjects;
using static Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath.WellpathTaskbar;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets;
using Dorvorio.Pres.Utils;
using UnityEngine;
using System;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Models.WellLogs;

namespace Dorvorio.Models.ApplicationSettings.WellView
{
    /// <summary>
    /// WellView preferences
    /// </summary>
    public class WellViewPreferences2
    {
        /// <summary>
        /// Full view build state
        /// </summary>
        public bool FullViewBuild;

        /// <summary>
        /// Side panel state
        /// </summary>
        public bool SidePanelOpen;

        /// <summary>
        /// Filters hidden state
        /// </summary>
        public bool HideFilters;

        /// <summary>
        /// Minimap hidden state
        /// </summary>
        public bool HideMinimap;

        /// <summary>
        /// Flat on welltop
        /// </summary>
        public string FlatOnWelltop;

        /// <summary>
        /// Flat on alignment
        /// </summary>
        public Alignment FlatOnAlignment;

        /// <summary>
        /// Is CPI drawer open
        /// </summary>
        public bool CpiDrawerOpen;
        
        /// <summary>
        /// Formations rendering options
        /// </summary>
        public RenderContent Formations;
        
        /// <summary>
        /// Members rendering options
        /// </summary>
        public RenderContent Members;
        
        /// <summary>
        /// Groups rendering options
        /// </summary>
        public RenderContent Groups;

        /// <summary>
        /// Cuttings photo option
        /// </summary>
        public bool CuttingsPhotoOn;

        /// <summary>
        /// Cpi rendering options
        /// </summary>
        public CpiPreferences Cpi;

        /// <summary>
        /// Logs and Cpi are classes, so assigning them from another preferences object shares the
        /// same instance.
        /// </summary>
        public LogPrefs Logs; 

        /// <summary>
        /// Stays null unless set; the Default below does not fill it.
        /// </summary>
        public Guid[] LogDependantWellboreIds;

        /// <summary>
        /// Each read builds a new WellViewPreferences with the same values as
        /// WellViewPreferences.Default, not an instance of this class.
        /// </summary>
        public static WellViewPreferences Default
        {
            get
            {
                return new WellViewPreferences
                {
                    FlatOn = FlatOnPreferences.Default,
                    ShowContentDrawerOpen = true,
                    CpiDrawerOpen = true,
                    RelativeGraphsDrawerOpen = true,
                    Formations = RenderContent.Default,
                    Members = RenderContent.Default,
                    Groups = RenderContent.Default,
                    CuttingsPhotoOn = true,
                    Cpi = CpiPreferences.Default
                };
            }
        }
    }
}
