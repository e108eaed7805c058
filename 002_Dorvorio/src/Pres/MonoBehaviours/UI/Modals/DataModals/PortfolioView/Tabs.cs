using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Shared.Models;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.ProductionProfiles;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Sentry;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using System;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    public static class Tabs
    {
        #region GENERAL
        /// <summary>
        /// Display names of the portfolio tabs.
        /// </summary>
        public const string Production = "Production";
        public const string Economics = "Economics";
        public const string Emissions = "Emissions";
        public const string ReservesAndResources = "Reserves and resources";

        /// <summary>
        /// Builds a new array on each access, so callers may change it freely.
        /// </summary>
        public static TabType[] PossibleTabs => new[] {
            TabType.Production,
            TabType.Economics,
            TabType.Emissions,
            TabType.ReservesAndResources,
        };
        #endregion
    }

    #region PRODUCTION

    public static class Production
    {
        public const string Oil = "Oil";
        public const string Gas = "Gas";
        public const string Cond = "Cond";
        public const string Ngl = "NGL";
        public const string Summary = "Summary";

        /// <summary>
        /// Unit labels. The mill. Sm3 label uses TextMeshPro rich text for the superscript.
        /// </summary>
        public const string Kboepd = "kboepd";
        public const string Mmboe = "mmboe";
        public const string MillSm3oe = "mill. Sm<sup><size=16>3</size></sup> o.e.";
        /// <summary>
        /// Barrels of oil equivalent per standard cubic metre.
        /// </summary>
        public const float Sm3ToBoe = 6.2898f;
        public const float DaysInYear = 365.25f;

        public static string[] TypesSorted => new[] { Oil, Ngl, Cond, Gas, Summary };

        #region Conversions

        /// <summary>
        /// Factors that turn mill. Sm3 o.e. per year into the target unit. 17.220535 = 6.2898 ×
        /// 1000 / 365.25, so 1 mill. Sm3 per year is about 17.22 kboepd. NGL gets 1.9 times the
        /// factor in both units (17.220535 × 1.9 = 32.719017).
        /// </summary>
        public static readonly UnitConversion[] Conversions = new[] {
            new UnitConversion(HcUnit.kboepd, Oil, 17.220535f),
            new UnitConversion(HcUnit.kboepd, Gas, 17.220535f),
            new UnitConversion(HcUnit.kboepd, Cond, 17.220535f),
            new UnitConversion(HcUnit.kboepd, Ngl, 32.719017f),
            new UnitConversion(HcUnit.kboepd, Summary, 17.220535f),
            new UnitConversion(HcUnit.millSm3oe, Oil, 1f),
            new UnitConversion(HcUnit.millSm3oe, Gas, 1f),
            new UnitConversion(HcUnit.millSm3oe, Cond, 1f),
            new UnitConversion(HcUnit.millSm3oe, Ngl, 1.9f),
            new UnitConversion(HcUnit.millSm3oe, Summary, 1f),
        };

        #endregion

        public class UnitConversion
        {
            public readonly HcUnit Unit;
            public readonly string Type;
            /// <summary>
            /// Multiplier, not an expression.
            /// </summary>
            public readonly float Formula;

            public UnitConversion(HcUnit unit, string type, float formula)
            {
                Unit = unit;
                Type = type;
                Formula = formula;
            }
        }
    }
    #endregion

    #region ECONOMICS

    public static class Economics
    {
        public const string Opex = "Opex";
        public const string Capex = "Capex";
        public const string TaxPayable = "Tax payable";
        public const string CashFlowAT = "Cash flow a.t.";
        public const string NPV = "NPV a.t.";
        public const string Revenue = "Revenue";
        public const string Summary = "Summary";

        public const string PlotLabel = "MNOK forecast real term, historical nominal";
        public const string Unit = "MNOK";

        /// <summary>
        /// Given in percent (10 means 10%), while CalculateNPV takes a fraction.
        /// </summary>
        public const float DefaultNpvDiscountRatePercentage = 10f;

        /// <summary>
        /// To keep plots sorted according to the same pattern everywhere
        /// </summary>
        public static string[] TypesSorted => new[] { Opex, Capex, TaxPayable, Revenue, CashFlowAT, NPV };

        /// <summary>
        /// Calculates NPV from a list of year values, where the first value is in the earliest year and the last (n-1) value is in n-1 year from now
        /// Assumes the first year value happens one year (t = 1) before the second value, which it will discount for NPV with t = 1, and so on.
        /// </summary>
        /// <param name="discountRate"> Discount rate in percentage (e.g. 10% = 0.1f)</param>
        /// <param name="yearValues"> The values for each of the n years, starting from the first year to the last (n-1) year.</param>
        /// <returns> NPV at year index 0, ie. year 1 AD or year 0 BC</returns>
        public static float CalculateNPV(float discountRate, params float[] yearValues)
        {
            // Discounts backwards, in the style of Horner's method. With rate 0.1 and values [110,
            // 121]: 121 / 1.1 = 110, then (110 + 110) / 1.1 = 200, the same as 110/1.1 + 121/1.21.
            // An empty array gives 0. A rate of -1 divides by zero.
            float npv = 0;
            // Start from last year, work all the way up
            for (int t = yearValues.Length - 1; t >= 0; t--)
            {
                var yearValue = yearValues[t];
                npv = (npv + yearValue) / (1 + discountRate);
            }
            return npv;
        }
        
        /// <summary>
        /// Calculates NPV from a list of year values, where the first value is in the last year and the last (n-1) value is in first year from now
        /// Assumes the first year value happens one year (t = 1) before the second value, which it will discount for NPV with t = 1, and so on.
        /// </summary>
        /// <param name="discountRate"> Discount rate in percentage (e.g. 10% = 0.1f)</param>
        /// <param name="yearValuesReversed"> The values for each of the n years, starting from the last year to the first (n-1) year.</param>
        /// <returns> NPV at year index 0, ie. year 1 AD or year 0 BC</returns>
        public static float CalculateNPVReversed(float discountRate, System.Collections.Generic.IEnumerable<float> yearValuesReversed)
        {
            // Same recurrence as CalculateNPV, but it reads values already in last-to-first order,
            // so no reversal or array is needed.
            float npv = 0;
            foreach (var yearValue in yearValuesReversed)
            {
                npv = (npv + yearValue) / (1 + discountRate);
            }
            return npv;
        }
    }

    #endregion

    #region EMISSIONS

    public static class Emissions
    {
        /// <summary>
        /// These labels double as colour keys in GetColor, so they must match exactly, including
        /// the rich-text tags.
        /// </summary>
        public const string Co2RichText = "CO<sub><size=16>2</size></sub> Discharge (total)";
        public const string NoxRichText = "NO<sub><size=16>x</size></sub> Discharge (total)";
        public const string Unit = "mill. tonnes";

        public static string[] TypesSorted => new[] { Co2RichText, NoxRichText };
    }

    #endregion
    
    #region UTILITY
    public static class Utility
    {
        /// <summary>
        /// Group labels for resource classes, also used as plot series names.
        /// </summary>
        public const string RCUnknown = "Unknown";
        public const string RC13 = "RC1-3";
        public const string RC47 = "RC4-7";
        public const string RC8 = "RC8";

        /// <summary>
        /// Returns colors. For reserves, reuses plot colors from production due to mismatch in naming 
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="Exception"></exception>
        public static Color GetColor(TabType tab, string colorName, Color summaryThemeColor, ColorManager colorManager = null)
        {
            // Reserves plots use the production series names, so they borrow production colours.
            if (tab == TabType.ReservesAndResources) tab = TabType.Production;
            // Falls back to the global colour manager when none is passed.
            if (colorManager == null) colorManager = Singleton<ColorManager>.Instance;
            
            string GetColorName()
            {
                switch (colorName)
                {
                    case Production.Oil:
                        return "oil";
                    case Production.Cond:
                        return "condensate";
                    case Production.Gas:
                        return "gas";
                    case Production.Ngl:
                        return "ngl";
                    case Production.Summary:
                        return "oil equivalents";
                    default:
                        // Only reached for production names other than Summary. Any unknown name
                        // throws.
                        throw new Exception($"Can't find a matching color-name for: {colorName}");
                }
            }
            
            switch(tab)
            {
                case TabType.Production:
                    if (colorName == Production.Summary) return summaryThemeColor;
                    return colorManager.GetColor("Custom hydrocarbon type", GetColorName()).ToUnityColor();
                case TabType.Economics:
                    switch (colorName)
                    {
                        case Economics.Revenue:
                            return ColorTools.FromHex("#DB354E");
                        case Economics.CashFlowAT:
                            return ColorTools.FromHex("#4557DA");
                        case Economics.NPV:
                            return ColorTools.FromHex("#FF9500");
                        case Economics.TaxPayable:
                            return ColorTools.FromHex("#898989");
                        case Economics.Capex:
                            return ColorTools.FromHex("#49C636");
                        case Economics.Opex:
                            return ColorTools.FromHex("#F8DB20");
                        case Economics.Summary:
                            return summaryThemeColor;
                        default:
                            Debug.LogError($"Can't find color for cash flow type: {colorName}");
                            // An unknown cash flow type still gets drawn, in a random colour,
                            // after being logged.
                            return ColorTools.Random();
                    }
                case TabType.Emissions:
                    switch (colorName)
                    {
                        case Emissions.Co2RichText:
                            return ColorTools.FromHex("#277A40");
                        case Emissions.NoxRichText:
                            return ColorTools.FromHex("#763C7F");
                        default:
                            // Unknown emission types are drawn white without any log.
                            return Color.white;
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(tab), tab, null);
            }
        }
        /// <summary>
        /// Maps each resource class onto one of the four group labels. Any class not listed throws.
        /// </summary>
        public static string GetResourceClassGroup(this ResourceClass rc)
        {
            switch (rc)
            {
                case ResourceClass.Unknown:
                    return RCUnknown;
                case ResourceClass.Zero:
                case ResourceClass.ZeroPlusOne:
                case ResourceClass.ZeroToThree:
                case ResourceClass.One:
                case ResourceClass.Two:
                case ResourceClass.Three:
                    return RC13;
                // Include 45, 47 because differentiation within RC 4 is not defined
                case ResourceClass.Four:
                case ResourceClass.FourToFive:
                case ResourceClass.FourToSeven:
                case ResourceClass.Five:
                case ResourceClass.Six:
                case ResourceClass.Seven:
                    return RC47;
                case ResourceClass.Eight:
                case ResourceClass.Nine:
                    return RC8;
                default:
                    throw new ArgumentOutOfRangeException(nameof(rc), rc, null);
            }
        }
        /// <summary>
        /// Display order of the groups, with Unknown last.
        /// </summary>
        public static string[] GetResourceClassGroupDefaultOrder()
        {
            return new[] { RC13, RC47, RC8, RCUnknown };
        }
    }
    #endregion
}
