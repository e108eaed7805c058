/*
 * Static element data for the XRF trace-element views. Each element is a property that builds a
 * TraceElement from literal values, in the order atomic number, symbol, name, group, period,
 * category, block and colour. All gathers them with Balance appended, and TryParse searches that
 * array. Three switch expressions map Category and Block values to display names and palette
 * colours; their default arm covers Unknown, None and any other value. Group works as the column
 * from 1 to NumGroups and period as the row from 1 to NumPeriods.
 */
using System;
using System.Linq;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils
{
    /// <summary>
    /// The periodic table of the trace elements the XRF cuttings logs report: number, symbol,
    /// name, group, period, category, block and CPK colour of every element, plus the XRF
    /// "Balance" (the part of a sample the measured elements leave). Lanthanides have Group -1
    /// and actinides Group -2: they are drawn in the two rows under the main table. Every read
    /// builds new instances; elements compare by atomic number.
    /// </summary>
    public static class PeriodicTable
    {
        /// <summary>Periods of the main table.</summary>
        public const int NumPeriods = 7;

        /// <summary>Groups (columns) of the main table.</summary>
        public const int NumGroups = 18;

        /// <summary>The XRF balance: number 0, no group, block or category.</summary>
        public static TraceElement Balance => new(0, "Bal", "Balance", 0, 0, Category.Unknown, Block.None, Color.gray);

        /// <summary>Every element in atomic-number order, then Balance.</summary>
        public static TraceElement[] All() => new[]
        {
            Hydrogen, Helium, Lithium, Beryllium, Boron, Carbon, Nitrogen, Oxygen, Fluorine, Neon,
            Sodium, Magnesium, Aluminum, Silicon, Phosphorus, Sulfur, Chlorine, Argon, Potassium, Calcium,
            Scandium, Titanium, Vanadium, Chromium, Manganese, Iron, Cobalt, Nickel, Copper, Zinc,
            Gallium, Germanium, Arsenic, Selenium, Bromine, Krypton, Rubidium, Strontium, Yttrium, Zirconium,
            Niobium, Molybdenum, Technetium, Ruthenium, Rhodium, Palladium, Silver, Cadmium, Indium, Tin,
            Antimony, Tellurium, Iodine, Xenon, Cesium, Barium, Lanthanum, Cerium, Praseodymium, Neodymium,
            Promethium, Samarium, Europium, Gadolinium, Terbium, Dysprosium, Holmium, Erbium, Thulium, Ytterbium,
            Lutetium, Hafnium, Tantalum, Tungsten, Rhenium, Osmium, Iridium, Platinum, Gold, Mercury,
            Thallium, Lead, Bismuth, Polonium, Astatine, Radon, Francium, Radium, Actinium, Thorium,
            Protactinium, Uranium, Neptunium, Plutonium, Americium, Curium, Berkelium, Californium, Einsteinium, Fermium,
            Mendelevium, Nobelium, Lawrencium, Rutherfordium, Dubnium, Seaborgium, Bohrium, Hassium, Meitnerium, Darmstadtium,
            Roentgenium, Copernicium, Nihonium, Flerovium, Moscovium, Livermorium, Tennessine, Oganesson,
            Balance
        };

        /// <summary>
        /// Looks an element up by symbol or name, ignoring case. Returns false, with element null,
        /// when nothing matches.
        /// </summary>
        public static bool TryParse(string symbolOrName, out TraceElement element)
        {
            // Element is set to null first, so every false return leaves it null.
            element = null;
            // Null, empty or whitespace-only input returns false without building the element
            // array.
            if (string.IsNullOrWhiteSpace(symbolOrName))
                return false;

            // Trimming lets " Fe " match. Only leading and trailing whitespace is removed.
            var key = symbolOrName.Trim();
            // Each call builds all 119 instances through All() and returns the first match in that
            // order, testing symbol and name in a case-insensitive way. Examples: "fe" finds Iron
            // by symbol, "IRON" finds Iron by name, and "bal" finds Balance, with atomic number 0
            // and Category.Unknown.
            element = All().FirstOrDefault(e => string.Equals(e.Symbol, key, StringComparison.OrdinalIgnoreCase)
                                                || string.Equals(e.Name, key, StringComparison.OrdinalIgnoreCase));
            // True exactly when a symbol or name matched.
            return element != null;
        }

        /// <summary>Display name of a category, e.g. "Alkaline earth metal".</summary>
        public static string GetCategoryName(Category category) => category switch
        {
            Category.AlkaliMetal => "Alkali metal",
            Category.AlkalineEarthMetal => "Alkaline earth metal",
            Category.TransitionMetal => "Transition metal",
            Category.BasicMetal => "Basic metal",
            Category.Metalloid => "Metalloid",
            Category.Nonmetal => "Nonmetal",
            Category.Halogen => "Halogen",
            Category.NobleGas => "Noble gas",
            Category.Lanthanide => "Lanthanide",
            Category.Actinide => "Actinide",
            _ => "Unknown"
        };

        /// <summary>Colour of a category in the category palette.</summary>
        public static Color GetCategoryColor(Category category) => category switch
        {
            Category.AlkaliMetal => ColorTools.FromHex("#FF6666"),
            Category.AlkalineEarthMetal => ColorTools.FromHex("#FFDEAD"),
            Category.TransitionMetal => ColorTools.FromHex("#FFC0C0"),
            Category.BasicMetal => ColorTools.FromHex("#CCCCCC"),
            Category.Metalloid => ColorTools.FromHex("#CCCC99"),
            Category.Nonmetal => ColorTools.FromHex("#A0FFA0"),
            Category.Halogen => ColorTools.FromHex("#FFFF99"),
            Category.NobleGas => ColorTools.FromHex("#C0FFFF"),
            Category.Lanthanide => ColorTools.FromHex("#FFBFFF"),
            Category.Actinide => ColorTools.FromHex("#FF99CC"),
            _ => Color.gray
        };

        /// <summary>Colour of a block in the block palette.</summary>
        public static Color GetBlockColor(Block block) => block switch
        {
            Block.S => ColorTools.FromHex("#F7A1A1"),
            Block.P => ColorTools.FromHex("#F9E08A"),
            Block.D => ColorTools.FromHex("#8AC6F9"),
            Block.F => ColorTools.FromHex("#9AE59A"),
            _ => Color.gray
        };

        /// <summary>
        /// Hydrogen sits in column 1, row 1, as a nonmetal in the s block. GetCategoryName gives
        /// "Nonmetal" for it, and GetCategoryColor gives the nonmetal palette colour.
        /// </summary>
        public static TraceElement Hydrogen => new(1, "H", "Hydrogen", 1, 1, Category.Nonmetal, Block.S, ColorTools.FromHex("#FFFFFF"));
        /// <summary>
        /// Helium is block S but group 18, so placing by group puts it over the noble gases. The
        /// block palette still gives it the s-block colour.
        /// </summary>
        public static TraceElement Helium => new(2, "He", "Helium", 18, 1, Category.NobleGas, Block.S, ColorTools.FromHex("#D9FFFF"));
        public static TraceElement Lithium => new(3, "Li", "Lithium", 1, 2, Category.AlkaliMetal, Block.S, ColorTools.FromHex("#CC80FF"));
        public static TraceElement Beryllium => new(4, "Be", "Beryllium", 2, 2, Category.AlkalineEarthMetal, Block.S, ColorTools.FromHex("#C2FF00"));
        /// <summary>
        /// Boron begins group 13 in period 2. Periods 2 and 3 list no element in groups 3 to 12, so
        /// those cells stay empty there.
        /// </summary>
        public static TraceElement Boron => new(5, "B", "Boron", 13, 2, Category.Metalloid, Block.P, ColorTools.FromHex("#FFB5B5"));
        public static TraceElement Carbon => new(6, "C", "Carbon", 14, 2, Category.Nonmetal, Block.P, ColorTools.FromHex("#909090"));
        public static TraceElement Nitrogen => new(7, "N", "Nitrogen", 15, 2, Category.Nonmetal, Block.P, ColorTools.FromHex("#3050F8"));
        public static TraceElement Oxygen => new(8, "O", "Oxygen", 16, 2, Category.Nonmetal, Block.P, ColorTools.FromHex("#FF0D0D"));
        /// <summary>
        /// Fluorine is the first Category.Halogen entry; the halogens found by category are F, Cl,
        /// Br, I, At and Ts.
        /// </summary>
        public static TraceElement Fluorine => new(9, "F", "Fluorine", 17, 2, Category.Halogen, Block.P, ColorTools.FromHex("#90E050"));
        public static TraceElement Neon => new(10, "Ne", "Neon", 18, 2, Category.NobleGas, Block.P, ColorTools.FromHex("#B3E3F5"));
        public static TraceElement Sodium => new(11, "Na", "Sodium", 1, 3, Category.AlkaliMetal, Block.S, ColorTools.FromHex("#AB5CF2"));
        public static TraceElement Magnesium => new(12, "Mg", "Magnesium", 2, 3, Category.AlkalineEarthMetal, Block.S, ColorTools.FromHex("#8AFF00"));
        /// <summary>
        /// Name lookup in TryParse matches only this spelling, ignoring case; the symbol "Al" also
        /// finds it.
        /// </summary>
        public static TraceElement Aluminum => new(13, "Al", "Aluminum", 13, 3, Category.BasicMetal, Block.P, ColorTools.FromHex("#BFA6A6"));
        public static TraceElement Silicon => new(14, "Si", "Silicon", 14, 3, Category.Metalloid, Block.P, ColorTools.FromHex("#F0C8A0"));
        public static TraceElement Phosphorus => new(15, "P", "Phosphorus", 15, 3, Category.Nonmetal, Block.P, ColorTools.FromHex("#FF8000"));
        public static TraceElement Sulfur => new(16, "S", "Sulfur", 16, 3, Category.Nonmetal, Block.P, ColorTools.FromHex("#FFFF30"));
        public static TraceElement Chlorine => new(17, "Cl", "Chlorine", 17, 3, Category.Halogen, Block.P, ColorTools.FromHex("#1FF01F"));
        public static TraceElement Argon => new(18, "Ar", "Argon", 18, 3, Category.NobleGas, Block.P, ColorTools.FromHex("#80D1E3"));
        /// <summary>
        /// Potassium opens period 4, the first row where groups 3 to 12 are filled.
        /// </summary>
        public static TraceElement Potassium => new(19, "K", "Potassium", 1, 4, Category.AlkaliMetal, Block.S, ColorTools.FromHex("#8F40D4"));
        public static TraceElement Calcium => new(20, "Ca", "Calcium", 2, 4, Category.AlkalineEarthMetal, Block.S, ColorTools.FromHex("#3DFF00"));
        /// <summary>
        /// Scandium is the first D-block element; every D-block entry here lies in groups 3 to 12.
        /// </summary>
        public static TraceElement Scandium => new(21, "Sc", "Scandium", 3, 4, Category.TransitionMetal, Block.D, ColorTools.FromHex("#E6E6E6"));
        public static TraceElement Titanium => new(22, "Ti", "Titanium", 4, 4, Category.TransitionMetal, Block.D, ColorTools.FromHex("#BFC2C7"));
        public static TraceElement Vanadium => new(23, "V", "Vanadium", 5, 4, Category.TransitionMetal, Block.D, ColorTools.FromHex("#A6A6AB"));
        public static TraceElement Chromium => new(24, "Cr", "Chromium", 6, 4, Category.TransitionMetal, Block.D, ColorTools.FromHex("#8A99C7"));
        public static TraceElement Manganese => new(25, "Mn", "Manganese", 7, 4, Category.TransitionMetal, Block.D, ColorTools.FromHex("#9C7AC7"));
        public static TraceElement Iron => new(26, "Fe", "Iron", 8, 4, Category.TransitionMetal, Block.D, ColorTools.FromHex("#E06633"));
        public static TraceElement Cobalt => new(27, "Co", "Cobalt", 9, 4, Category.TransitionMetal, Block.D, ColorTools.FromHex("#F090A0"));
        public static TraceElement Nickel => new(28, "Ni", "Nickel", 10, 4, Category.TransitionMetal, Block.D, ColorTools.FromHex("#50D050"));
        public static TraceElement Copper => new(29, "Cu", "Copper", 11, 4, Category.TransitionMetal, Block.D, ColorTools.FromHex("#C88033"));
        public static TraceElement Zinc => new(30, "Zn", "Zinc", 12, 4, Category.TransitionMetal, Block.D, ColorTools.FromHex("#7D80B0"));
        /// <summary>
        /// Gallium is Category.BasicMetal, so it takes the basic metal colour in the category
        /// palette and the p-block colour in the block palette.
        /// </summary>
        public static TraceElement Gallium => new(31, "Ga", "Gallium", 13, 4, Category.BasicMetal, Block.P, ColorTools.FromHex("#C28F8F"));
        /// <summary>
        /// Germanium is a metalloid; the other metalloids listed are B, Si, As, Sb and Te.
        /// </summary>
        public static TraceElement Germanium => new(32, "Ge", "Germanium", 14, 4, Category.Metalloid, Block.P, ColorTools.FromHex("#668F8F"));
        public static TraceElement Arsenic => new(33, "As", "Arsenic", 15, 4, Category.Metalloid, Block.P, ColorTools.FromHex("#BD80E3"));
        public static TraceElement Selenium => new(34, "Se", "Selenium", 16, 4, Category.Nonmetal, Block.P, ColorTools.FromHex("#FFA100"));
        public static TraceElement Bromine => new(35, "Br", "Bromine", 17, 4, Category.Halogen, Block.P, ColorTools.FromHex("#A62929"));
        public static TraceElement Krypton => new(36, "Kr", "Krypton", 18, 4, Category.NobleGas, Block.P, ColorTools.FromHex("#5CB8D1"));
        public static TraceElement Rubidium => new(37, "Rb", "Rubidium", 1, 5, Category.AlkaliMetal, Block.S, ColorTools.FromHex("#702EB0"));
        public static TraceElement Strontium => new(38, "Sr", "Strontium", 2, 5, Category.AlkalineEarthMetal, Block.S, ColorTools.FromHex("#00FF00"));
        /// <summary>
        /// Yttrium fills group 3 of period 5. In periods 6 and 7 no entry has group 3, because
        /// those rows start their f-block series there.
        /// </summary>
        public static TraceElement Yttrium => new(39, "Y", "Yttrium", 3, 5, Category.TransitionMetal, Block.D, ColorTools.FromHex("#94FFFF"));
        public static TraceElement Zirconium => new(40, "Zr", "Zirconium", 4, 5, Category.TransitionMetal, Block.D, ColorTools.FromHex("#94E0E0"));
        public static TraceElement Niobium => new(41, "Nb", "Niobium", 5, 5, Category.TransitionMetal, Block.D, ColorTools.FromHex("#73C2C9"));
        public static TraceElement Molybdenum => new(42, "Mo", "Molybdenum", 6, 5, Category.TransitionMetal, Block.D, ColorTools.FromHex("#54B5B5"));
        public static TraceElement Technetium => new(43, "Tc", "Technetium", 7, 5, Category.TransitionMetal, Block.D, ColorTools.FromHex("#3B9E9E"));
        public static TraceElement Ruthenium => new(44, "Ru", "Ruthenium", 8, 5, Category.TransitionMetal, Block.D, ColorTools.FromHex("#248F8F"));
        public static TraceElement Rhodium => new(45, "Rh", "Rhodium", 9, 5, Category.TransitionMetal, Block.D, ColorTools.FromHex("#0A7D8C"));
        public static TraceElement Palladium => new(46, "Pd", "Palladium", 10, 5, Category.TransitionMetal, Block.D, ColorTools.FromHex("#006985"));
        public static TraceElement Silver => new(47, "Ag", "Silver", 11, 5, Category.TransitionMetal, Block.D, ColorTools.FromHex("#C0C0C0"));
        public static TraceElement Cadmium => new(48, "Cd", "Cadmium", 12, 5, Category.TransitionMetal, Block.D, ColorTools.FromHex("#FFD98F"));
        /// <summary>
        /// Indium and Tin are basic metals in groups 13 and 14 of period 5.
        /// </summary>
        public static TraceElement Indium => new(49, "In", "Indium", 13, 5, Category.BasicMetal, Block.P, ColorTools.FromHex("#A67573"));
        public static TraceElement Tin => new(50, "Sn", "Tin", 14, 5, Category.BasicMetal, Block.P, ColorTools.FromHex("#668080"));
        public static TraceElement Antimony => new(51, "Sb", "Antimony", 15, 5, Category.Metalloid, Block.P, ColorTools.FromHex("#9E63B5"));
        public static TraceElement Tellurium => new(52, "Te", "Tellurium", 16, 5, Category.Metalloid, Block.P, ColorTools.FromHex("#D47A00"));
        public static TraceElement Iodine => new(53, "I", "Iodine", 17, 5, Category.Halogen, Block.P, ColorTools.FromHex("#940094"));
        public static TraceElement Xenon => new(54, "Xe", "Xenon", 18, 5, Category.NobleGas, Block.P, ColorTools.FromHex("#429EB0"));
        /// <summary>
        /// Name lookup matches only this spelling of Cesium, ignoring case; the symbol "Cs" also
        /// finds it.
        /// </summary>
        public static TraceElement Cesium => new(55, "Cs", "Cesium", 1, 6, Category.AlkaliMetal, Block.S, ColorTools.FromHex("#57178F"));
        public static TraceElement Barium => new(56, "Ba", "Barium", 2, 6, Category.AlkalineEarthMetal, Block.S, ColorTools.FromHex("#00C900"));
        /// <summary>
        /// Lanthanum has group -1 instead of a main-table column, which starts the lanthanide row.
        /// Period 6 still records its row in the main table.
        /// </summary>
        public static TraceElement Lanthanum => new(57, "La", "Lanthanum", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#70D4FF"));
        public static TraceElement Cerium => new(58, "Ce", "Cerium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#FFFFC7"));
        public static TraceElement Praseodymium => new(59, "Pr", "Praseodymium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#D9FFC7"));
        public static TraceElement Neodymium => new(60, "Nd", "Neodymium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#C7FFC7"));
        public static TraceElement Promethium => new(61, "Pm", "Promethium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#A3FFC7"));
        /// <summary>
        /// The lanthanides all share Category.Lanthanide, Block.F, group -1 and period 6, and
        /// differ only in number, symbol, name and colour.
        /// </summary>
        public static TraceElement Samarium => new(62, "Sm", "Samarium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#8FFFC7"));
        public static TraceElement Europium => new(63, "Eu", "Europium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#61FFC7"));
        public static TraceElement Gadolinium => new(64, "Gd", "Gadolinium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#45FFC7"));
        public static TraceElement Terbium => new(65, "Tb", "Terbium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#30FFC7"));
        public static TraceElement Dysprosium => new(66, "Dy", "Dysprosium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#1FFFC7"));
        public static TraceElement Holmium => new(67, "Ho", "Holmium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#00FF9C"));
        public static TraceElement Erbium => new(68, "Er", "Erbium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#00E675"));
        public static TraceElement Thulium => new(69, "Tm", "Thulium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#00D452"));
        public static TraceElement Ytterbium => new(70, "Yb", "Ytterbium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#00BF38"));
        /// <summary>
        /// Lutetium closes the group -1 series. Numbers 57 to 71 give fifteen entries, so the
        /// lanthanide row holds fifteen elements, fewer than NumGroups.
        /// </summary>
        public static TraceElement Lutetium => new(71, "Lu", "Lutetium", -1, 6, Category.Lanthanide, Block.F, ColorTools.FromHex("#00AB24"));
        /// <summary>
        /// The main table of period 6 resumes at group 4 with Hafnium.
        /// </summary>
        public static TraceElement Hafnium => new(72, "Hf", "Hafnium", 4, 6, Category.TransitionMetal, Block.D, ColorTools.FromHex("#4DC2FF"));
        public static TraceElement Tantalum => new(73, "Ta", "Tantalum", 5, 6, Category.TransitionMetal, Block.D, ColorTools.FromHex("#4DA6FF"));
        public static TraceElement Tungsten => new(74, "W", "Tungsten", 6, 6, Category.TransitionMetal, Block.D, ColorTools.FromHex("#2194D6"));
        public static TraceElement Rhenium => new(75, "Re", "Rhenium", 7, 6, Category.TransitionMetal, Block.D, ColorTools.FromHex("#267DAB"));
        public static TraceElement Osmium => new(76, "Os", "Osmium", 8, 6, Category.TransitionMetal, Block.D, ColorTools.FromHex("#266696"));
        public static TraceElement Iridium => new(77, "Ir", "Iridium", 9, 6, Category.TransitionMetal, Block.D, ColorTools.FromHex("#175487"));
        public static TraceElement Platinum => new(78, "Pt", "Platinum", 10, 6, Category.TransitionMetal, Block.D, ColorTools.FromHex("#D0D0E0"));
        /// <summary>
        /// Gold, for example, resolves to GetCategoryName "Transition metal" and to the d-block
        /// colour of GetBlockColor.
        /// </summary>
        public static TraceElement Gold => new(79, "Au", "Gold", 11, 6, Category.TransitionMetal, Block.D, ColorTools.FromHex("#FFD123"));
        public static TraceElement Mercury => new(80, "Hg", "Mercury", 12, 6, Category.TransitionMetal, Block.D, ColorTools.FromHex("#B8B8D0"));
        public static TraceElement Thallium => new(81, "Tl", "Thallium", 13, 6, Category.BasicMetal, Block.P, ColorTools.FromHex("#A6544D"));
        public static TraceElement Lead => new(82, "Pb", "Lead", 14, 6, Category.BasicMetal, Block.P, ColorTools.FromHex("#575961"));
        public static TraceElement Bismuth => new(83, "Bi", "Bismuth", 15, 6, Category.BasicMetal, Block.P, ColorTools.FromHex("#9E4FB5"));
        /// <summary>
        /// Polonium is Category.BasicMetal, so it shares the basic metal palette colour with Tl, Pb
        /// and Bi.
        /// </summary>
        public static TraceElement Polonium => new(84, "Po", "Polonium", 16, 6, Category.BasicMetal, Block.P, ColorTools.FromHex("#AB5C00"));
        public static TraceElement Astatine => new(85, "At", "Astatine", 17, 6, Category.Halogen, Block.P, ColorTools.FromHex("#754F45"));
        /// <summary>
        /// Radon closes period 6 at group 18.
        /// </summary>
        public static TraceElement Radon => new(86, "Rn", "Radon", 18, 6, Category.NobleGas, Block.P, ColorTools.FromHex("#428296"));
        /// <summary>
        /// Francium opens period 7, the last of NumPeriods rows.
        /// </summary>
        public static TraceElement Francium => new(87, "Fr", "Francium", 1, 7, Category.AlkaliMetal, Block.S, ColorTools.FromHex("#420066"));
        public static TraceElement Radium => new(88, "Ra", "Radium", 2, 7, Category.AlkalineEarthMetal, Block.S, ColorTools.FromHex("#007D00"));
        /// <summary>
        /// Actinium has group -2, which starts the actinide row under the lanthanides.
        /// </summary>
        public static TraceElement Actinium => new(89, "Ac", "Actinium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#70ABFA"));
        public static TraceElement Thorium => new(90, "Th", "Thorium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#00BAFF"));
        public static TraceElement Protactinium => new(91, "Pa", "Protactinium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#00A1FF"));
        public static TraceElement Uranium => new(92, "U", "Uranium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#008FFF"));
        public static TraceElement Neptunium => new(93, "Np", "Neptunium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#0080FF"));
        public static TraceElement Plutonium => new(94, "Pu", "Plutonium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#006BFF"));
        /// <summary>
        /// The actinides all share Category.Actinide, Block.F, group -2 and period 7.
        /// </summary>
        public static TraceElement Americium => new(95, "Am", "Americium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#545CF2"));
        public static TraceElement Curium => new(96, "Cm", "Curium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#785CE3"));
        public static TraceElement Berkelium => new(97, "Bk", "Berkelium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#8A4FE3"));
        public static TraceElement Californium => new(98, "Cf", "Californium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#A136D4"));
        public static TraceElement Einsteinium => new(99, "Es", "Einsteinium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#B31FD4"));
        public static TraceElement Fermium => new(100, "Fm", "Fermium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#B31FBA"));
        public static TraceElement Mendelevium => new(101, "Md", "Mendelevium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#B30DA6"));
        public static TraceElement Nobelium => new(102, "No", "Nobelium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#BD0D87"));
        /// <summary>
        /// Lawrencium closes the group -2 series; numbers 89 to 103 also give fifteen entries.
        /// </summary>
        public static TraceElement Lawrencium => new(103, "Lr", "Lawrencium", -2, 7, Category.Actinide, Block.F, ColorTools.FromHex("#C70066"));
        /// <summary>
        /// Period 7's main table resumes at group 4 with Rutherfordium, matching Hafnium in period
        /// 6.
        /// </summary>
        public static TraceElement Rutherfordium => new(104, "Rf", "Rutherfordium", 4, 7, Category.TransitionMetal, Block.D, ColorTools.FromHex("#CC0059"));
        public static TraceElement Dubnium => new(105, "Db", "Dubnium", 5, 7, Category.TransitionMetal, Block.D, ColorTools.FromHex("#D1004F"));
        public static TraceElement Seaborgium => new(106, "Sg", "Seaborgium", 6, 7, Category.TransitionMetal, Block.D, ColorTools.FromHex("#D90045"));
        public static TraceElement Bohrium => new(107, "Bh", "Bohrium", 7, 7, Category.TransitionMetal, Block.D, ColorTools.FromHex("#E00038"));
        public static TraceElement Hassium => new(108, "Hs", "Hassium", 8, 7, Category.TransitionMetal, Block.D, ColorTools.FromHex("#E6002E"));
        /// <summary>
        /// Meitnerium has Category.Unknown, so GetCategoryName returns "Unknown" and
        /// GetCategoryColor returns gray, the same results as for Balance.
        /// </summary>
        public static TraceElement Meitnerium => new(109, "Mt", "Meitnerium", 9, 7, Category.Unknown, Block.D, ColorTools.FromHex("#EB0026"));
        /// <summary>
        /// Numbers 109 to 118 all use the same colour string, so colour alone does not tell them
        /// apart.
        /// </summary>
        public static TraceElement Darmstadtium => new(110, "Ds", "Darmstadtium", 10, 7, Category.Unknown, Block.D, ColorTools.FromHex("#EB0026"));
        public static TraceElement Roentgenium => new(111, "Rg", "Roentgenium", 11, 7, Category.Unknown, Block.D, ColorTools.FromHex("#EB0026"));
        public static TraceElement Copernicium => new(112, "Cn", "Copernicium", 12, 7, Category.Unknown, Block.D, ColorTools.FromHex("#EB0026"));
        /// <summary>
        /// Nihonium to Livermorium are Block.P with Category.Unknown: the block palette colours
        /// them as p-block and the category palette as gray.
        /// </summary>
        public static TraceElement Nihonium => new(113, "Nh", "Nihonium", 13, 7, Category.Unknown, Block.P, ColorTools.FromHex("#EB0026"));
        public static TraceElement Flerovium => new(114, "Fl", "Flerovium", 14, 7, Category.Unknown, Block.P, ColorTools.FromHex("#EB0026"));
        public static TraceElement Moscovium => new(115, "Mc", "Moscovium", 15, 7, Category.Unknown, Block.P, ColorTools.FromHex("#EB0026"));
        public static TraceElement Livermorium => new(116, "Lv", "Livermorium", 16, 7, Category.Unknown, Block.P, ColorTools.FromHex("#EB0026"));
        /// <summary>
        /// Tennessine has Category.Halogen, unlike its Unknown neighbours, so GetCategoryName gives
        /// it "Halogen".
        /// </summary>
        public static TraceElement Tennessine => new(117, "Ts", "Tennessine", 17, 7, Category.Halogen, Block.P, ColorTools.FromHex("#EB0026"));
        /// <summary>
        /// Oganesson ends the real elements. In All() the element with atomic number n sits at
        /// index n - 1 for n from 1 to 118, and Balance follows at index 118.
        /// </summary>
        public static TraceElement Oganesson => new(118, "Og", "Oganesson", 18, 7, Category.NobleGas, Block.P, ColorTools.FromHex("#EB0026"));
    }
}
