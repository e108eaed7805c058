/*
 * Builds one collapsible drawer that groups the map objects of a single data type. Init reads the
 * objects once and labels the drawer with the type's sprite, its name and the object count. It
 * then fills an alphabetically sorted object list, sets the list height from the number of rows
 * with a cap of MaxHeight, loads the actions that apply to all of these objects together, and
 * applies the current theme. SetTheme, OpenDrawer and CloseDrawer only pass their calls on to the
 * serialized child components, so the list and options are empty until Init has run.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Components.OptionsLayout;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;
using static Dorvorio.Pres.MonoBehaviours.Map.MapLayers.DataTypeExtensions;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector
{
    public class DataTypeOptionsDrawer : MonoBehaviour
    {
        [SerializeField]
        private PlainDrawerRect _drawer;
        [SerializeField]
        private MapObjectList _mapObjectList;
        [SerializeField]
        private OptionsLayout _optionsLayout;

        /// <summary>
        /// Upper bound for the object list height set in Init; however many objects are passed, the
        /// list is never made taller than this.
        /// </summary>
        public const float MaxHeight = 120f;

        public BoolWatchable IsExpanded => _drawer.IsExpanded;
        
        public void Init(DataType dataType, IEnumerable<MapObject> mapObjects)
        {
            // Reuses the input when it is already an array and otherwise enumerates it once, so
            // the label count, the list and the actions all work from the same objects.
            var objs = mapObjects as MapObject[] ?? mapObjects.ToArray();
            _drawer.Init(dataType.Sprite(), $"{dataType.Name(false, objs.Length)} ({objs.Length})", true);
            var settings = new MapObjectList.Settings(MapObjectList.Type.Standard, true, false, true, true)
            {
                SortAlphabetically = true
            };
            _mapObjectList.Init(new WatchableList<IMapObjectIdentifier>(objs), settings);
            // Height is the layout size for objs.Length rows of 20 plus 5, clamped to MaxHeight;
            // Vector2.up leaves the width delta at 0. For example, a layout size of 60 gives 65,
            // and a layout size of 200 is cut to 120.
            _mapObjectList.RectTr.sizeDelta = Vector2.up * Mathf.Min(MaxHeight,
                RectTransformExtensions.CalculateLayoutSize(0, 0, objs.Length, 20f) + 5
            );
            
            _optionsLayout.InitOptions(dataType.GetDataTypeMultiObjectActions(objs));
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style)
        {
            _drawer.SetTheme(style);
            _mapObjectList.SetTheme(style);
            // The Image on the list object is tinted with the light UI color; GetComponent runs
            // again on every theme change.
            _mapObjectList.GetComponent<Image>().color = style.UiLight;
            _optionsLayout.SetTheme(style);
        }

        public void OpenDrawer()
        {
            _drawer.SetOpen(true);
        }
        
        public void CloseDrawer()
        {
            _drawer.SetOpen(false);
        }
    }
}
