/*
 * Holds the catalogue of predefined element ratios that the element plotting UI offers. Each entry
 * pairs one or two plot items with a category and a formula, and its symbol and colour are derived
 * from those items. TryParseRatioElement finds an entry by symbol, ignoring case.
 * GetGlossaryDescription maps a lowercased symbol to explanatory text, and ElementRatio.Caluculate
 * applies an entry's formula to two measured values. Single-element entries carry formula None and
 * no Element2, so they have nothing to combine and only display their one element.
 */
using System;
using System.Linq;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements
{
    /// <summary>
    /// Each predefined ratio carries exactly one of these values. GetGroupDescription accepts each
    /// named member, including NotSet, and throws ArgumentOutOfRangeException for any other value,
    /// such as a combination of members.
    /// </summary>
    [Flags] public enum RatioCategory
    {
        /// <summary>
        /// No predefined entry uses NotSet.
        /// </summary>
        NotSet = -99,
        Sand = 0,
        ShaleCarbonate = 1,
        BiogenicProd = 2,
        OrganicPres = 3,
        ProvDeposit = 4
    }
    
    /// <summary>
    /// None marks single-element entries, Ratio divides the first value by the second, and
    /// Difference subtracts the second from the first.
    /// </summary>
    [Flags] public enum RatioFormula
    {
        /// <summary>
        /// None is 1, so a default RatioFormula (0) matches no named member, and Caluculate throws
        /// for it just as it does for None.
        /// </summary>
        None = 1,
        Ratio = 2,
        Difference = 4,
    }
    
    /// <summary>
    /// Static lookup over PreDefinedRatios. The glossary switch throws NotImplementedException for
    /// any symbol outside its case list, and the message names the ratio. Symbols listed more than
    /// once resolve to their first entry. For example, the manganese/aluminium pair appears under
    /// both Sand and ProvDeposit with the same elements and formula, so its symbol is identical and
    /// lookups return the Sand entry.
    /// </summary>
    public static class ElementRatios
    {
        #region Lists
        
        // @formatter:off
        public static readonly ElementRatio[] PreDefinedRatios = new[]
        {
            new ElementRatio(PeriodicTable.Silicon, PeriodicTable.Aluminum, RatioCategory.Sand, RatioFormula.Ratio),
            new ElementRatio(PeriodicTable.Zirconium, PeriodicTable.Rubidium, RatioCategory.Sand, RatioFormula.Ratio),
            new ElementRatio(PeriodicTable.Manganese, PeriodicTable.Aluminum, RatioCategory.Sand, RatioFormula.Ratio),
            new ElementRatio(CuttingsXrfLog.SiO2, PeriodicTable.Zirconium, RatioCategory.Sand, RatioFormula.Ratio),
            
            new ElementRatio(PeriodicTable.Iron, PeriodicTable.Aluminum, RatioCategory.ShaleCarbonate, RatioFormula.Ratio),
            new ElementRatio(PeriodicTable.Potassium, PeriodicTable.Aluminum, RatioCategory.ShaleCarbonate, RatioFormula.Ratio),
            new ElementRatio(PeriodicTable.Calcium, PeriodicTable.Aluminum, RatioCategory.ShaleCarbonate, RatioFormula.Ratio),
            new ElementRatio(PeriodicTable.Magnesium, PeriodicTable.Aluminum, RatioCategory.ShaleCarbonate, RatioFormula.Ratio),

            new ElementRatio(PeriodicTable.Phosphorus, RatioCategory.BiogenicProd),
            new ElementRatio(PeriodicTable.Zinc, RatioCategory.BiogenicProd),
            new ElementRatio(PeriodicTable.Copper, RatioCategory.BiogenicProd),
            new ElementRatio(PeriodicTable.Molybdenum, RatioCategory.BiogenicProd),
            
            new ElementRatio(PeriodicTable.Vanadium, PeriodicTable.Chromium, RatioCategory.OrganicPres, RatioFormula.Ratio),
            new ElementRatio(PeriodicTable.Uranium, RatioCategory.OrganicPres),
            new ElementRatio(PeriodicTable.Nickel, RatioCategory.OrganicPres),
            new ElementRatio(PeriodicTable.Sulfur, RatioCategory.OrganicPres),

            new ElementRatio(PeriodicTable.Titanium, PeriodicTable.Niobium, RatioCategory.ProvDeposit, RatioFormula.Difference),
            new ElementRatio(PeriodicTable.Manganese, PeriodicTable.Aluminum, RatioCategory.ProvDeposit, RatioFormula.Ratio)
        };
        // @formatter:on
        
        #endregion
        
        #region Methods

        public static bool TryParseRatioElement(string symbol, out ElementRatio element)
        {
            // symbol must not be null, since ToLower on a null reference throws. ToLower uses the
            // current culture on both sides of the comparison.
            string symbolLower = symbol.ToLower(); // Ignore case when comparing strings
            // Scans the array in order and stops at the first match, so the earlier of two
            // duplicate symbols always wins.
            element = PreDefinedRatios.FirstOrDefault(e => e.Symbol.ToLower().Equals(symbolLower));
            // When nothing matches, FirstOrDefault leaves element null and the method returns
            // false.
            return element != null;
        }

        /// <summary> Description per ratio when filtering on elements </summary>
        public static string GetGlossaryDescription(ElementRatio ratio) => ratio.Symbol.ToLower() switch
        {
            "sio2/zr" => "A positive correlation between silica and zirkonium is associated with clastic influx, while a negative correlation tend to be associated with biogenic silica",
            "ba" => "Barium, Ba, can be used as a proxy for marine productivity (McManus et al., 1998), with high productivity marked by high Ba contents. However, in the oil and gas industry, barite is a common component of drilling mud and high Ba contents may indicate contamination by drilling fluid, and thus care must be taken in interpretation.",
            "ca/al" => "The Ca/Al ratio reflects the amount of carbonate material. In conjunction with very high S values, however, it may indicate anhydrite / gypsum deposits.",
            "cr" => "High Cr often marks chrome spinel input, found in mafic and ultramafic rocks. It also occurs in chromite and Cr - bearing mica, and is also common in clay minerals and degraded mafic minerals(e.g.Torres-Ruiz et al., 2003).",
            "cu/al" or "cu" => "Cu behaves as a micronutrient and is accumulated from planktonic growth in surface waters. High Cu contents suggest high productivity, with a high organic matter flux and reducing conditions allowing Cu fixation in the sediment (Tribovillard et al., 2006).",
            "fe/al" => "The Fe/Al ratio reflects variation in the dominant clay mineralogy, with high values in mudstones suggesting higher chlorite contents.Fe is also associated with pyrite and other iron sulphides in reducing conditions.",
            "k/al" => "The K/Al ratio reflects variations in the dominant clay mineralogy. In mudstones, a high ratio indicates a more illitic / micaceous nature whereas a low ratio indicates a more kaolinitic / smectitic nature(Niebuhr, 2005; Wehausen and Brumsack, 1999). High ratios in sandstone reflect a high potassic feldspar content.",
            "mg/al" => "In carbonates, high Mg suggests the presence of dolomite. High Mg/Al ratios are also associated with clay minerals containing more Mg, such as chlorite; whilst low ratios suggest clay minerals containing little or no Mg, such as kaolinite.In igneous rocks, Mg is present in mafic minerals such as hornblende, augite, pyroxene, olivine and members of the biotite-phlogopite series.",
            "mn/al" => "Mn is frequently depleted in sediments in dysoxic to anoxic environments. Mn oxyhydroxides undergo reductive dissolution and are remobilised into the liquid phase(Riquier et al., 2006; Arthur and Sageman, 1994). High Mn contents may be found at maximum flooding surfaces which are often well developed hiatus surfaces with reduced sedimentation. Due to the lower sedimentation rates, Mn redox cycling is more efficient and thus leads to elevated Mn contents in the sediment(Mabrouk et al., 2006).",
            "mo" => "Molybdenum, Mo, is used as a proxy for biogenic productivity, often associated with terrestrial organic matter.",
            "nb" => "Nb is an incompatible element which is enriched in the melt in the upper part of a magma chamber during fractionation. Together with Zr and Y, it is an important element used in differentiating between volcanic magmas. Nb is resistant to silicate weathering and is considered a reliable marker of sediment provenance.",
            "ni" => "Nickel, Ni, is used as a marker for organic matter preservation during anoxic depositional conditions. In sedimentary rocks, Ni is often concentrated in coals and in associated with other metal sulphides e.g.pyrite, chalcopyrite and often correlates well with Cu in sulphide - rich rocks.Ratios of e.g.Ni / Co and V/ (V + Ni) are used as indicators of anoxia. Ni substitutes for Fe and Mg and is therefore enriched in ultramafic and mafic rocks.",
            "p" => "Phosphorus, P, is present in clay, organic matter and in apatite (Ca phosphate), and can often mark production of shell material.",
            "rb" => "Rubidium, Rb, is present in K-containing minerals (K-feldspar, mica, clay minerals) and in fine - grained siliciclastic rocks. It is associated with relatively fine - grained fractions, including clay minerals and micas(Chen et al., 2006; Dypvik and Harris, 2001).",
            "s" => "Pyrite (FeS2) is the dominant sulphur carrier in mudrocks. In evaporite deposits, S is also frequently found in anhydrite / gypsum",
            "si/al" => "The Si/Al ratio reflects the clastic influx (silt vs. clay) which in turn is a reflection of the depositional energy(Riquier et al., 2006).In hemipelagic facies it also provides information about detrital vs.biogenic sedimentation. An increase in Si flux can be associated with stronger winds transporting quartz silts to basinal settings or with higher productivity of siliceous planktonic organisms(e.g.radiolaria)(e.g.Tribovillard et al., 2005).",
            "th" => "Thorium, Th as a naturally radioactive element, and with K and U it forms part of spectral gamma logs. Th may be used as an indicator of fine - grained clastic material.",
            "ti/al" => "In sedimentary environments, higher Ti/Al ratios either indicate a different provenance for the terrigenous-detrital material or a more energetic (shallower) depositional environment(Mutterlose et al., 2003).Ti is present in most igneous rocks, for instance in rutile, anatase, ilmenite, augite, titanite (sphene) and brookite.",
            "u" => "Uranium, U is scavenged from the soluble phase by organic substances like peat, humus, decaying animal and plant remains, and may be precipitated with phosphates, glauconite, clay and iron hydroxides to form sedimentary U deposits.With K and Th it forms part of spectral gamma logs and may be used as an indicator of organic matter preservation in sedimentary deposits.",
            "v/cr" => "The V/Cr ratio is a measure of redox conditions in a depositional environment, with higher ratios indicating more O2-poor / dysoxic conditions(Riquier et al., 2005, 2006). \nTypical values lie in the ranges:\noxic < 2 \ndysoxic c. 2 - 4.25 \nanoxic > 4.25",
            "v" => "Vanadium is soluble as H2VO4- in oxidising environments but adsorbed and co-precipitated with Fe under reducing conditions, but only if the element is present in leachable forms. Any V concentrated into minerals such as ilmenite would be unlikely to be affected by redistribution processes(Middelburg et al., 1988).",
            "zn" => "Zn behaves as a micronutrient and is removed quantitatively in surface waters by plankton growth.High Zn contents indicate high organic matter flux and reducing conditions allowing Zn fixation in the sediment(Tribovillard et al., 2006).",
            "zr/rb" => "Changes in the Zr/Rb ratio reflect variation in the proportions of coarser (high Zr) and finer(higher Rb) grained clastic material.Higher Zr/ Rb values indicate coarser material.",
            "zr" => "Zr is enriched in heavy minerals, especially in zircon. Due to its hardness, durability and chemical inertness, zircon persists in sedimentary deposits and is a common constituent of most sands. It is associated with the relatively coarse - grained fraction of fine - grained siliciclastic sediments(Chen et al., 2006; Calvert et al., 1996; Dypvik and Harris, 2001). Zr is an incompatible element which is enriched in the melt in the upper part of a magma chamber during fractionation.Together with Y and Nb, it is an important element used in differentiating between volcanic magmas. Because it is chemically inert, Zr is resistant to silicate weathering and is considered a reliable marker of sediment provenance.",
            _ => throw new NotImplementedException("Can't find a glossary description for :" + ratio.Name),
        };
        // @formatter:on
        

        public static string GetGroupDescription(this RatioCategory category) => category switch
        {
            RatioCategory.ProvDeposit or
            RatioCategory.NotSet or
            RatioCategory.OrganicPres or
            RatioCategory.BiogenicProd or
            RatioCategory.ShaleCarbonate or
            RatioCategory.Sand => string.Empty,
            _ => throw new ArgumentOutOfRangeException(nameof(category), category, null)
        };
        
        #endregion
    }
    
    /// <summary>
    /// Immutable after construction. Symbol, Color and Formula are fixed by whichever constructor
    /// is used, and ItemType is always RatioElement.
    /// </summary>
    public class ElementRatio : IElement, IPlotItem
    {
        /// <summary>
        /// Element2 is set only by the two-element constructor and stays null for single-element
        /// entries.
        /// </summary>
        public readonly IPlotItem Element1, Element2;

        /// <summary>
        /// Used as the lookup key by TryParseRatioElement and GetGlossaryDescription, both of which
        /// compare it lowercased.
        /// </summary>
        public string Symbol { get; }
        /// <summary>
        /// Same string as Symbol, so labels and lookup keys never differ.
        /// </summary>
        public string Name => Symbol;
        public Color Color { get; }
        public PlotItemType ItemType { get; } = PlotItemType.RatioElement;

        /// <summary>
        /// Selects the group the ratio is listed under.
        /// </summary>
        public readonly RatioCategory Category;
        public readonly RatioFormula Formula;

        /// <summary>
        /// Wraps a single plot item and copies its symbol and colour unchanged, so the entry shows
        /// the same label and colour as the element itself.
        /// </summary>
        public ElementRatio(IPlotItem item, RatioCategory category)
        {
            Element1 = item;
            Category = category;
            // With formula None, calling Caluculate on this entry throws
            // ArgumentOutOfRangeException.
            Formula = RatioFormula.None;

            Symbol = item.Symbol;
            Color = item.Color;
        }

        /// <summary>
        /// Builds a two-element entry, with el1 as the first operand and el2 as the second for
        /// Caluculate.
        /// </summary>
        public ElementRatio(IElement el1, IElement el2, RatioCategory category, RatioFormula formula)
        {
            Element1 = el1;
            Element2 = el2;
            Category = category;
            Formula = formula;

            // The symbol joins the first element's symbol, the formula's symbol and the second
            // element's symbol, in that order, with no spaces.
            Symbol = Element1.Symbol + formula.GetSymbol() + Element2.Symbol;
            // Takes the midpoint of the two colours channel by channel, alpha included. For
            // example, (1,0,0,1) and (0,0,1,1) give (0.5,0,0.5,1).
            Color = Color.Lerp(el1.Color, el2.Color, 0.5f);
        }

        
        /// <summary>
        /// Applies this entry's own formula, with val1 as Element1's value and val2 as Element2's
        /// value.
        /// </summary>
        public double Caluculate(double val1, double val2)
            => Caluculate(val1, val2, Formula);

        /// <summary>
        /// For example, val1 12 and val2 4 give 3 with Ratio and 8 with Difference. Under IEEE
        /// double rules, Ratio with val2 0 returns positive or negative infinity, or NaN when val1
        /// is also 0, rather than throwing. None, and any value that is not exactly Ratio or
        /// Difference, throws.
        /// </summary>
        public static double Caluculate(double val1, double val2, RatioFormula fomula) => fomula switch
        {
            RatioFormula.Ratio => val1 / val2,
            RatioFormula.Difference => val1 - val2,
            _ => throw new ArgumentOutOfRangeException(nameof(fomula), fomula, null)
        };
    }
}
