using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Surfaces;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Surfaces;
using Dorvorio.Startup;
using Dorvorio.Surfaces;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.HoverInfoWidget
{
    /// <summary>
    /// Legend for one surface: a dropdown of surfaces whose map sublayer is enabled, a stack of
    /// colour bars built from the surface's gradient, and depth labels carrying the domain's unit.
    /// </summary>
    public class SurfaceLegendWidget : UiWidget
    {
        private Guid _surfaceId = Guid.Empty;
        private Vector2 _surfacePosition = new Vector2(0,0);

        [SerializeField]
        private GameObject surfaceLegendTransform;

        [SerializeField]
        private GameObject imagePrefab;

        [SerializeField]
        private Image backgroundImage;

        [SerializeField]
        private TMP_Text noSurfacesText;

        private SurfaceObject2D surfaceObject2D;
        private int colorsSections;
        private int gradientIndex;
        private string unit = "";
        private Vector2 minMaxDepth;

        [SerializeField]
        private TMP_Dropdown _dropdownTmp;

        private List<Guid> _listedSurfaceIds = new List<Guid>();

        /// <summary>
        /// With no surface listed yet, it waits for the first OnSurfaceUpdated through Refresh,
        /// which unsubscribes itself once it has run.
        /// </summary>
        protected override UiWidget InitWidget()
        {
            AddOptionsToDropdown(new Guid[] { });
            if (_dropdownTmp.options.Count > 0)
            {
                // Picks the first listed surface, so the legend matches the dropdown's first option.
                Init(_listedSurfaceIds[0]);
            }
            else
            {
                DataManagerFactory.GetSurfaceManager().OnSurfaceUpdated += Refresh;
            }
            // Removing before adding keeps a repeated InitWidget from attaching the handler twice.
            _dropdownTmp.onValueChanged.RemoveListener(OnDropdownValueChanged);
            _dropdownTmp.onValueChanged.AddListener(OnDropdownValueChanged);

            return this;
        }

        /// <summary>
        /// When the id does not resolve to a surface, the previous surface's handlers are removed,
        /// the unit and colour bar are left as they were, and only the no-surfaces text is hidden.
        /// </summary>
        public void Init(Guid surfaceId)
        {
            if (surfaceObject2D != null)
            {
                surfaceObject2D.GradientIndexChanged -= UpdateGradient;
                surfaceObject2D.OnColorsRangeChanged -= ColorsRangeChanged;
            }
            surfaceObject2D = DataManagerFactory.GetSurfaceManager().GetSurface(surfaceId);
            _surfaceId = surfaceId;
            if (surfaceObject2D != null)
            {
                // Each handler is removed before it is added, so switching surfaces through the
                // dropdown never stacks duplicate subscriptions on the same object.
                DataManagerFactory.GetSurfaceManager().OnSurfaceUpdated -= AddOptionsToDropdown;
                surfaceObject2D.GradientIndexChanged -= UpdateGradient;
                surfaceObject2D.OnColorsRangeChanged -= ColorsRangeChanged;
                DataManagerFactory.GetSurfaceManager().OnSurfaceUpdated += AddOptionsToDropdown;
                surfaceObject2D.GradientIndexChanged += UpdateGradient;
                surfaceObject2D.OnColorsRangeChanged += ColorsRangeChanged;
                gradientIndex = surfaceObject2D.SurfacePopupUserSettings.SelectedGradient;
                colorsSections = (int)surfaceObject2D.AmountOfColors;
                minMaxDepth = new Vector2(surfaceObject2D.SurfacePopupUserSettings.DepthRangeMinValue,
                    surfaceObject2D.SurfacePopupUserSettings.DepthRangeMaxValue);
                // A domain that is Unknown or not a named enum value gets no unit suffix.
                string[] domainArray = Enum.GetNames(typeof(Domain));
                if (surfaceObject2D.SurfaceClient.Domain != Shared.Models.Surfaces.Domain.Unknown &&
                    domainArray.Contains(surfaceObject2D.SurfaceClient.Domain.ToString()))
                {
                    if (surfaceObject2D.SurfaceClient.Domain == Domain.Meter)
                        unit = " m";
                    else if (surfaceObject2D.SurfaceClient.Domain == Domain.Millisecond)
                        unit = " ms";
                    else if (surfaceObject2D.SurfaceClient.Domain == Domain.Feet)
                        unit = " ft";
                    else unit = "";
                }
                else
                {
                    unit = "";
                }
                UpdateColorBar();
                // Rebuilding the options moves the dropdown selection onto this surface.
                AddOptionsToDropdown(new Guid[] { });
            }

            noSurfacesText.gameObject.SetActive(false);

            // Apply theme
            SetTheme2(ApplicationSettings.Theme.UiStyle);
        }

        protected override void SetTheme2(IUiStyle style)
        {
            var surfaceLegendBackgroundColor = style.UiDark;
            // Theme index 1 takes the light background; any other index takes the dark one.
            if (ApplicationSettings.Theme.Index == 1)
            {
                surfaceLegendBackgroundColor = style.UiLight;
            }
            backgroundImage.color = surfaceLegendBackgroundColor.Alpha(0.75f);
            foreach (var item in surfaceLegendTransform.GetComponentsInChildren<TMP_Text>().Append(noSurfacesText)
                         .ToArray())
            {
                item.StyleText(TextType.Regular);
                item.color = style.UiMainFontColor;
            }
            _dropdownTmp.StyleDropdown(style, DropdownStyle.Secondary);
        }

        /// <summary>
        /// The argument is ignored; the list is always rebuilt from the surface manager.
        /// </summary>
        private void AddOptionsToDropdown(Guid[] surfacesGuids)
        {
            // The listener is detached while options are rebuilt and the value is set, so neither
            // change fires OnDropdownValueChanged and re-enters Init.
            _dropdownTmp.onValueChanged.RemoveListener(OnDropdownValueChanged);
            _dropdownTmp.ClearOptions();
            var surfacesAndSublayers = new Dictionary<Guid, string>();

            foreach (var surface in DataManagerFactory.GetSurfaceManager()._surfaces)
            {
                if (surface == null) continue;
                MapObjectSubLayer equalSublayer = null;


                IEditableSublayer sublayer = Singleton<ContentManager>.Instance.ContentFactory.GetSubLayerForContentId(surface.ContentId);
                if (sublayer == null)
                {
                    Debug.LogError("Surface " + surface.Name + " has no sublayer assigned yet");
                    continue;
                }

                // If several sublayers share the ContentId, the last one matched decides whether
                // it counts as enabled.
                foreach (var subLayer in Singleton<LayerManager>.Instance.SubLayers)
                {
                    if (!(subLayer is MapObjectSubLayer mapObjectLayer)) continue;
                    if (mapObjectLayer.ContentId.Equals(sublayer.ContentId))
                    {
                        equalSublayer = mapObjectLayer;
                    }
                }

                if (equalSublayer == null || !equalSublayer.IsEnabled) continue;
                // TryAdd drops duplicate ContentIds, so each surface appears once.
                surfacesAndSublayers.TryAdd(surface.ContentId, surface.Name);
            }
            _dropdownTmp.AddOptions(surfacesAndSublayers.Values.ToList());
            _listedSurfaceIds = surfacesAndSublayers.Keys.ToList();


            if (surfacesAndSublayers.Count > 0 && surfaceObject2D != null && surfaceObject2D.SurfaceClient != null)
            {
                var equalSurface = surfacesAndSublayers.FirstOrDefault(x => x.Key == surfaceObject2D.SurfaceClient.ContentId);
                var secondElement = equalSurface.Key;
                var findingMe = surfacesAndSublayers.Keys.ToList().IndexOf(secondElement);
                // When the current surface is not among the listed ones, FirstOrDefault returns an
                // empty key and the selection falls back to 0.
                if (findingMe == -1)
                    findingMe = 0;
                _dropdownTmp.value = findingMe;
            }
            if (_dropdownTmp.options.Count > 0)
            {
                noSurfacesText.gameObject.SetActive(false);
                if (_surfaceId != Guid.Empty)
                {
                    UpdateColorBar();
                }
            }
            else
            {
                noSurfacesText.gameObject.SetActive(true);
                foreach (Transform sufserColor in surfaceLegendTransform.transform)
                {
                    Destroy(sufserColor.gameObject);
                }
            }
            _dropdownTmp.onValueChanged.AddListener(OnDropdownValueChanged);
        }

        /// <summary>
        /// The index is applied to the listed surface ids, which are in the same order as the
        /// options.
        /// </summary>
        private void OnDropdownValueChanged(int index)
        {
            var surfaceId = _listedSurfaceIds[index];
            Init(surfaceId);
        }

        private void UpdateGradient(int index)
        {
            gradientIndex = index;
            UpdateColorBar();
        }

        private void ColorsRangeChanged(int newColorSection, Vector2 newMinMaxDepth)
        {
            colorsSections = newColorSection;
            minMaxDepth = newMinMaxDepth;
            UpdateColorBar();
        }

        /// <summary>
        /// Requires surfaceObject2D to be set; it rebuilds every child of the legend from scratch.
        /// </summary>
        private void UpdateColorBar()
        {
            var minDepth = surfaceObject2D.SurfaceClient.SurfaceCoordinateUtilities.MinValueDepth;
            var maxDepth = surfaceObject2D.SurfaceClient.SurfaceCoordinateUtilities.MaxValueDepth;
            //deletes the sufserColors, which are displayed at the moment
            foreach (Transform sufserColor in surfaceLegendTransform.transform)
            {
                Destroy(sufserColor.gameObject);
            }

            //rounds up or down the first and last depth levels
            var firstDepthLvl = RoundDown(Mathf.FloorToInt(minMaxDepth.x), colorsSections);
            var lastDepthLvl = RoundUp(Mathf.CeilToInt(minMaxDepth.y), colorsSections);

            //calculates the distance from the first- to the last depth level
            float diffFtoL = (lastDepthLvl - firstDepthLvl);
            //calculates how many sectors there will be if the user-defined sectors will be used
            var minAmount = Mathf.CeilToInt(diffFtoL / colorsSections);
            //calculates how many sectors there should be if the user-defined sectors should be used
            var maxAmount = colorsSections;
            var lessThan10sections = false;
            //limits the amount of sectors to 10, because there is no space for more sectors in the pop up
            //sets the max amount of sectors to 10 and calculates the new length of the sectors 
            if (minAmount > 10)
            {
                maxAmount = Mathf.CeilToInt(diffFtoL / 10.0f);
                lessThan10sections = true;
            }
            //calculates the new length of the sectors and creates a List with sectors
            List<int> colorSections = surfaceObject2D.GenerateRangesForDepths(minDepth, maxDepth, firstDepthLvl, lastDepthLvl, maxAmount);
            //converts the list with sectors to a list of string
            var depthListAsString = colorSections.ConvertAll(x => x.ToString());
            var minDepthPixel = Mathf.CeilToInt(minDepth);
            // When the surface reaches past the first or last level, a "Below" or "Above" label is
            // added for the open-ended band.
            if (colorSections[0] > minDepthPixel)
                depthListAsString.Insert(0, "Below");
            var maxDepthPixel = Mathf.FloorToInt(maxDepth);
            if (colorSections[colorSections.Count-1] < maxDepthPixel)
                depthListAsString.Add("Above");

            //creates the colorstrip
            var colors = new List<double>();
            var lowerBound = 0.0;
            var upperBound = 255.0;
            //creates values from 0 to 255 based on the colorSections and lowestDepth and alpha based on that
            //example: 5 colorSections, lowestDepth is 1500, uppestDepth is 1600, Surface starts at 1450, ends at 1650
            //level 0-1500 rgb: 0 - 63.75 - 127.5; 1500 - 1600 rgb: 63.75 - 103.75 - 191.25 - 255; 1600-sea level rgb: 191.25 - 255
            if (Mathf.CeilToInt(minDepth) < firstDepthLvl)
                lowerBound = (surfaceObject2D.color_lower_bound * 255.0f);
            if (Mathf.FloorToInt(maxDepth) > lastDepthLvl)
                upperBound = (surfaceObject2D.color_upper_bound * 255.0f);
            var depthListCount = colorSections.Count - 1;
            // In gradient mode the bars are one more than the intervals, one per label.
            if (lessThan10sections)
                depthListCount++;
            for (var i = 0; i < depthListCount; i++)
            {
                double rgb;
                //If there is only 1 section
                if (depthListCount == 1)
                    rgb = (255.0f / 2.0f);
                else
                    rgb = lowerBound + (double)i * ((upperBound - lowerBound) / (double)(depthListCount - 1));
                colors.Add(rgb / 255.0);
            }
            // Extra 0 and 1 stops cover the parts of the surface outside the levels, matching the
            // Below and Above labels.
            if (Mathf.CeilToInt(minDepth) < firstDepthLvl)
                colors.Insert(0, 0.0);
            if (Mathf.FloorToInt(maxDepth) > lastDepthLvl)
                colors.Add(1.0f);
            //uses the colorstrip to create and initialize the colorbar
            for (var i = 0; i < colors.Count; i++)
            {
                //creates the colorbar
                GameObject newSuRa = Instantiate(imagePrefab, surfaceLegendTransform.transform);
                // Each new bar goes first, so the last one created ends up at the top of the
                // legend.
                newSuRa.transform.SetAsFirstSibling();
                var foundUnit = unit;

                if (lessThan10sections)
                {
                    //handles the details and deletes not needed details
                    newSuRa.transform.GetChild(1).gameObject.SetActive(false);
                    //initializes the gradient colorbar
                    newSuRa.GetComponent<GradientBarGenerator>().gradient = surfaceLegendTransform.GetComponent<SurfaceGradients>().gradient[gradientIndex];
                    newSuRa.GetComponent<GradientBarGenerator>().lowerValue = (float)colors[i];
                    var returnValue = 1.0f;
                    // The last bar runs up to 1.0.
                    if (i != colors.Count - 1)
                        returnValue = (float)colors[i + 1];
                    newSuRa.GetComponent<GradientBarGenerator>().upperValue = returnValue;
                    newSuRa.GetComponent<GradientBarGenerator>().enabled = true;

                    //Sets the text to the colorbar
                    if (i == colors.Count - 2)
                    {
                        //gets the LowerDepthlevel and sets it
                        newSuRa.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text =
                            depthListAsString[i] + foundUnit;

                        //handles the lower details and displays them
                        newSuRa.transform.GetChild(2).gameObject.SetActive(true);
                        // Below and Above take no unit.
                        if (depthListAsString[i + 1].Equals("Above"))
                            foundUnit = "";

                        //gets the higher Depthlevel and sets it
                        newSuRa.transform.GetChild(2).gameObject.GetComponent<TMP_Text>().text =
                            depthListAsString[i + 1] + foundUnit;
                        break;
                    }
                    else
                    {
                        //gets the LowerDepthlevel and sets it
                        if (i == 0 && depthListAsString[i].Equals("Below"))
                            foundUnit = "";
                        newSuRa.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text =
                            depthListAsString[i] + foundUnit;
                    }
                }
                else
                {
                    // Colour i pairs with label i, and since bars are added first, the top bar
                    // gets the highest value.
                    var t = (float)colors[i];
                    //initializes the colorbar with a normal color, based on the gradient
                    newSuRa.GetComponent<Image>().color = surfaceLegendTransform.GetComponent<SurfaceGradients>().gradient[gradientIndex].Evaluate(t);


                    //Sets the text to the colorbar
                    if (i == colors.Count - 1)
                    {
                        //gets the LowerDepthlevel and sets it
                        newSuRa.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text =
                            depthListAsString[i] + foundUnit;

                        //handles the lower details and displays them
                        newSuRa.transform.GetChild(2).gameObject.SetActive(true);
                        if (depthListAsString[i+1].Equals("Above"))
                            foundUnit = "";

                        //gets the higher Depthlevel and sets it
                        newSuRa.transform.GetChild(2).gameObject.GetComponent<TMP_Text>().text =
                            depthListAsString[i + 1] + foundUnit;
                    }
                    else
                    {
                        //gets the LowerDepthlevel and sets it
                        if (i == 0 && depthListAsString[i].Equals("Below"))
                            foundUnit = "";
                        newSuRa.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text =
                            depthListAsString[i] + foundUnit;
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only while the dropdown is empty; it needs at least one id in the array.
        /// </summary>
        private void Refresh(Guid[] surfacesGuids)
        {
            if (_dropdownTmp.options.Count == 0)
            {
                DataManagerFactory.GetSurfaceManager().OnSurfaceUpdated -= Refresh;
                Init(surfacesGuids[0]);
            }
        }

        public override WidgetPrefs GetDefaultPrefs()
        {
            return new WidgetPrefs(show: true, dockAtBottom: false, new Vector2(0, 0));
        }

        /// <summary>
        /// Floors toward negative infinity, for example RoundDown(-15, 10) = -20, and RoundUp(15,
        /// 10) = 20. roundTo must not be zero.
        /// </summary>
        private int RoundDown(int value, int roundTo)
        {
            return ((int)Math.Floor((double)value / roundTo) * roundTo);
        }

        private int RoundUp(int value, int roundTo)
        {
            return ((int)Math.Ceiling((double)value / roundTo) * roundTo);
        }
    }
}
