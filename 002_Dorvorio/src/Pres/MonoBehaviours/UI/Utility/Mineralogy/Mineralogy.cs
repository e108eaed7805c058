/*
 * Serves as a static catalogue of minerals and mineral groups, each built from two strings and a
 * Unity colour, and lets callers find one by symbol or by name. Every entry is an
 * expression-bodied property, so each read builds a new object. The arrays All and AllGroups
 * collect these reads, and the two TryParse methods scan them with lower-cased string comparison
 * and return the first hit. The nested QemscanStandards and XrdStandards classes build further
 * lists and groups from the same properties. XrdStandards also maps a mineral's Name to a fixed
 * description text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy
{
    /// <summary>
    /// All members are static getters, not stored fields, so nothing is cached. Reading Quartz
    /// twice gives two separate Mineral objects, and each read of a group constructs its member
    /// minerals again. Code that needs one shared instance must keep the result it got.
    /// </summary>
    public static class Mineralogy
    {
        /// <summary>
        /// Scans All in array order and returns true with the first entry whose Symbol equals
        /// symbol once both are lower-cased. On a miss, mineral is null and the result is false.
        /// </summary>
        public static bool TryParseBySymbol(string symbol, out Mineral mineral)
        {
            // A null symbol throws NullReferenceException here instead of returning false. ToLower
            // uses the current culture, so letter mapping can differ between locales.
            var lowerCopy = symbol.ToLower();
            // FirstOrDefault stops at the first match, so when several entries share a symbol,
            // their order in All decides which one is returned and the later ones are never found
            // this way.
            mineral = All.FirstOrDefault(e => e.Symbol.ToLower().Equals(lowerCopy));
            return mineral != null;
        }

        /// <summary>
        /// Plain name lookup: forwards with asGroup false, so only All is consulted.
        /// </summary>
        public static bool TryParseByName(string name, out Mineral mineral) => TryParseByName(name, false, out mineral);

        /// <summary>
        /// Matches on Name, lower-cased on both sides like the symbol lookup, and returns the first
        /// hit; a null name throws on ToLower. When asGroup is true, AllGroups is searched first
        /// and All serves as a fallback, so a group beats a mineral with the same Name.
        /// </summary>
        public static bool TryParseByName(string name, bool asGroup, out Mineral mineral)
        {
            var lower = name.ToLower();

            // Local function that captures lower, so the input is lowered once and reused for both
            // searches. It accepts AllGroups as well as All because a MineralGroup array converts
            // to IEnumerable<Mineral>, which requires MineralGroup to be a Mineral.
            Mineral TryParse(IEnumerable<Mineral> collection) => collection.FirstOrDefault(e => e.Name.ToLower().Equals(lower));

            // Example: with asGroup true, "other phases" is tried first against AllGroups, where
            // OtherPhasesGroup is built from the string "Other Phases". Only on a miss is All
            // tried, where the OtherPhases mineral carries the same text. With asGroup false both
            // operands search All, so a miss there still ends as null.
            mineral = TryParse(asGroup ? AllGroups : All) ?? TryParse(All);

            return mineral != null;
        }

        /// <summary>
        /// Lookup table for both TryParse methods; its order is the tie-break order for repeated
        /// symbols or names. Unqualified names here resolve to Mineralogy's own properties, so
        /// AdditionalMinerals in the first part is the gray one. XrdStandards.AdditionalMinerals at
        /// the end is the separate white one, and since both pass "Additional Minerals", a match on
        /// that text meets the gray one first. Each read constructs every listed object anew,
        /// including each group's members.
        /// </summary>
        public static Mineral[] All => new[]
        {
            Quartz, KFeldspar, Plagioclase, Titanite, Zeolites, OpalineSilica, Biotite, Muscovite, Glauconite, Illite,
            Chlorite, Kaolinite, Smectite, Albite, Oligoclase, AndesineAnorthite, Zircon, QuartzClayMix, OtherClays,
            Calcite, Dolomite, Kutnohorite, Magnesite, Siderite, Rhodochrosite, Aragonite, FeDolomite, Ankerite, Marl,
            Pyrite, Marcasite, Olivine, Pyroxenes, Amphiboles, Garnet, Gypsum, Bassanite, Anhydrite, Barite, Celestine,
            Jarosite, Ettringite, Hematite, Goethite, Magnetite, Anatase, Rutile, Portlandite, Brownmillerite,
            RutileAnatase, FeOxides, Fluorite, Halite, Apatite, Hydrocalumite, Amorphous, OtherPhases, AdditionalMinerals,
            Unclassified, Anorthoclase, Andesine, Labradorite, Bytownite, Anorthite, Phlogopite, Annite, FeMuscovite,
            Paragonite, MuscoviteIllite, Clinochlore, Chamosite, Berthierine, IlliteSmectite, Montmorillonite,
            Nontronite, Saponite, Beidellite, Stevensite, Vermiculite, Palygorskite, Sepiolite, SideriteMagnesite,
            FeTiOxides, Ilmenite, Ulvospinel, BariteCelestine, Sylvite, Dravite, DraviteSchorl, Schorl, Elbaite, Almandine,
            Spessartine, Pyrope, Grossular, Andradite, Uvarovite, Epidote, Zoisite, Piemontite, Allanite,
            KyaniteSillimaniteAndalusite, Staurolite, Topaz, Augite, Diopside, DiopsideHedenbergite, Hedenbergite,
            Aegirine, Hornblende, Tremolite, Actinolite, Anthophyllite, Glaucophane, Riebeckite, Pargasite, Enstatite,
            Orthopyroxene, Ferrosillite, Talc, Antigorite, LizarditeChrysotile, Forsterite, Fayalite, Cordierite, Chloritoid,
            Thorite, Magnesiochromite, Chromite, ChromiteSpinel, Spinel, Hercynite, Gahnite, Cassiterite, Corundum,
            Baddeleyite, Perovskite, HollanditeCoronadite, Monazite, Xenotime, Florencite, Chalcopyrite, CuSulphides,
            Sphalerite, Galena, Pentlandite, Gibbsite, Scheelite, Halotrichite, Schwertmannite, Aluminium, Copper, Steel,
            OtherPhasesBLS, LowConfidence,

            XrdStandards.TotalSilicatesGroup, XrdStandards.TotalCarbonitesGroup, XrdStandards.TotalClays, XrdStandards.TotalOtherGroup,
            XrdStandards.OtherHalides, XrdStandards.OtherOxides, XrdStandards.OtherSulphides, XrdStandards.TotalOtherGroup, XrdStandards.TotalCarbonitesGroup,
            XrdStandards.TotalSilicatesGroup, XrdStandards.AdditionalMinerals
        };

        /// <summary>
        /// Searched only by TryParseByName with asGroup true. It holds 14 outer groups. The
        /// QemscanStandards groups are not in it, and the XrdStandards groups are reachable only
        /// through All.
        /// </summary>
        public static MineralGroup[] AllGroups => new[]
        {
            KFeldsparGroup, AndesineAnorthiteGroup, BiotiteGroup, MuscoviteGroup, IlliteGroup, ChloriteGroup, SmectiteGroup,
            AnkeriteGroup, SideriteGroup, FeOxidesGroup, BariteGroup, HaliteGroup, OtherPhasesGroup, UnclassifiedGroup
        };

        /// <summary>
        /// Each entry is built from two strings and a colour. new Color(r, g, b) takes float
        /// channels in the 0 to 1 range with alpha 1, while ToUnityColor is called with three
        /// integers up to 255, e.g. (255, 204, 0) for opaline silica.
        /// </summary>
        public static Mineral Quartz => new("Qz", "Quartz", new Color(0.94f, 0.9f, 0.55f));
        public static Mineral KFeldspar => new("Kfs", "K-Feldspar", new Color(0.04f, 0.5f, 0.5f));
        public static Mineral Plagioclase => new("Pl", "Plagioclase", new Color(0.5f, 1.00f, 1.00f));
        public static Mineral Titanite => new("Ttn", "Titanite", new Color(0.83f, 0.71f, 0.55f));
        public static Mineral Zeolites => new("Zeo", "Zeolites", new Color(0.63f, 0.83f, 0.8f));
        public static Mineral OpalineSilica => new("OpalS", "Opaline silica", ColorTools.ToUnityColor(255, 204, 0));
        public static Mineral Biotite => new("Bio", "Biotite", ColorTools.ToUnityColor(160, 82, 45));
        public static Mineral Muscovite => new("Mus", "Muscovite", ColorTools.ToUnityColor(0, 100, 0));
        public static Mineral Glauconite => new("Glau", "Glauconite", new Color(0.56f, 0.93f, 0.56f));
        public static Mineral Illite => new("Illi", "Illite", new Color(0.08f, 0.75f, 0.07f));
        public static Mineral Chlorite => new("Chl", "Chlorite", ColorTools.ToUnityColor(171, 171, 0));
        public static Mineral Kaolinite => new("Kao", "Kaolinite", new Color(0.82f, 0.41f, 0.13f));
        public static Mineral Smectite => new("Smec", "Smectite", ColorTools.ToUnityColor(245, 222, 179));
        public static Mineral Albite => new("Alb", "Albite", new Color(0.5f, 1.00f, 1.00f));
        public static Mineral Oligoclase => new("Oli", "Oligoclase", ColorTools.ToUnityColor(77, 230, 230));
        public static Mineral AndesineAnorthite => new("AndAn", "Andesine Anorthite", new Color(0.08f, 0.76f, 0.76f));
        public static Mineral Zircon => new("Zi", "Zircon", new Color(1f, 0f, 1f));
        public static Mineral QuartzClayMix => new("QzClMix", "Quartz-Clay mix", new Color(0.6f, 0.81f, 0.2f));
        public static Mineral OtherClays => new("OthCl", "Other Clays", new Color(0.42f, 0.56f, 0.15f));
        public static Mineral Calcite => new("Cal", "Calcite", new Color(0.75f, 0.75f, 1f));
        public static Mineral Dolomite => new("Dol", "Dolomite", new Color(0.59f, 0.59f, 1f));
        public static Mineral Kutnohorite => new("Kut", "Kutnohorite", new Color(0.58f, 0.0f, 0.83f));
        public static Mineral Magnesite => new("Mgs", "Magnesite", new Color(0.4f, 0.54f, 0.56f));
        public static Mineral Siderite => new("Sd", "Siderite", ColorTools.ToUnityColor(181, 119, 121));
        public static Mineral Rhodochrosite => new("Rds", "Rhodochrosite", new Color(0.96f, 0.67f, 0.74f));
        public static Mineral Aragonite => new("Arg", "Aragonite", ColorTools.ToUnityColor(238, 169, 184));
        public static Mineral FeDolomite => new("FeDo", "Fe-Dolomite", new Color(0.5f, 0.48f, 1f));
        public static Mineral Ankerite => new("Ank", "Ankerite", new Color(0.5f, 0.36f, 1f));
        public static Mineral Marl => new("Mrl", "Marl", new Color(0.61f, 0.63f, 0.75f));
        public static Mineral Pyrite => new("Py", "Pyrite", new Color(1f, 0.84f, 0.04f));
        public static Mineral Marcasite => new("Mrc", "Marcasite", new Color(0.81f, 0.8f, 0.02f));
        public static Mineral Olivine => new("Ol", "Olivine", new Color(0.51f, 0.69f, 0.16f));
        public static Mineral Pyroxenes => new("Pyx", "Pyroxenes", new Color(0.36f, 0.34f, 0.48f));
        public static Mineral Amphiboles => new("Amp", "Amphiboles", new Color(0.54f, 0.39f, 0.36f));
        public static Mineral Garnet => new("Grt", "Garnet", new Color(0.92f, 0.03f, 0.02f));
        public static Mineral Gypsum => new("Gp", "Gypsum", new Color(0.56f, 0.31f, 0.73f));
        public static Mineral Bassanite => new("Bas", "Bassanite", new Color(0.47f, 0.33f, 0.25f));
        public static Mineral Anhydrite => new("Anh", "Anhydrite", new Color(0.86f, 0.44f, 0.84f));
        public static Mineral Barite => new("Brt", "Barite", new Color(0.50f, 0.25f, 0.50f));
        public static Mineral Celestine => new("Clt", "Celestine", new Color(0.62f, 0.20f, 0.78f));
        public static Mineral Jarosite => new("Jrs", "Jarosite", new Color(0.75f, 0.98f, 0.1f));
        public static Mineral Ettringite => new("Ett", "Ettringite", new Color(0.91f, 0.81f, 0.22f));
        public static Mineral Hematite => new("Hem", "Hematite", new Color(0.24f, 0.24f, 0.24f));
        public static Mineral Goethite => new("Gth", "Goethite", new Color(0.76f, 0.46f, 0.45f));
        public static Mineral Magnetite => new("Mag", "Magnetite", new Color(0.40f, 0.54f, 0.56f));
        public static Mineral Anatase => new("Ant", "Anatase", new Color(0.15f, 0.38f, 0.65f));
        public static Mineral Rutile => new("Rt", "Rutile", new Color(1f, 0f, 0f));
        public static Mineral Portlandite => new("Por", "Portlandite", new Color(0.84f, 0.8f, 0.75f));
        /// <summary>
        /// Brownmillerite, Hydrocalumite, Amorphous and AdditionalMinerals all use Color.gray.
        /// Other pairs also repeat a colour, such as Plagioclase and Albite, or Rutile and
        /// RutileAnatase, so colour alone does not identify a mineral.
        /// </summary>
        public static Mineral Brownmillerite => new("Bwm", "Brownmillerite", Color.gray);
        public static Mineral RutileAnatase => new("Ru_An", "Rutile-Anatase", new Color(1f, 0f, 0f));
        public static Mineral FeOxides => new("FeOx", "Fe-Oxides", new Color(0.5f, 0f, 0f));
        public static Mineral Fluorite => new("Fl", "Fluorite", new Color(0.46f, 0.1f, 0.59f));
        public static Mineral Halite => new("Hl", "Halite", new Color(1f, 0.76f, 0.76f));
        public static Mineral Apatite => new("Ap", "Apatite", new Color(1f, 0.07f, 0.58f));
        public static Mineral Hydrocalumite => new("Hyc", "Hydrocalumite", Color.gray);
        public static Mineral Amorphous => new("Amrph", "Amorphous", Color.gray);
        /// <summary>
        /// Shares its second string with XrdStandards.AdditionalMinerals but differs in first
        /// string and colour; the two are separate objects.
        /// </summary>
        public static Mineral AdditionalMinerals => new("AddMin", "Additional Minerals", Color.gray);
        public static Mineral OtherPhases => new("OtPh", "Other Phases", ColorTools.ToUnityColor(211, 211, 211));
        public static Mineral Unclassified => new("Un", "Unclassified", new Color(0.19f, 0.19f, 0.19f));
        /// <summary>
        /// From Anorthoclase through LowConfidence, every entry passes the same first string, "Xx".
        /// These entries differ only in their second string and colour.
        /// </summary>
        public static Mineral Anorthoclase => new("Xx", "Anorthoclase", ColorTools.ToUnityColor(0, 170, 170));
        public static Mineral Andesine => new("Xx", "Andesine", ColorTools.ToUnityColor(221, 235, 247));
        public static Mineral Labradorite => new("Xx", "Labradorite", ColorTools.ToUnityColor(155, 194, 230));
        public static Mineral Bytownite => new("Xx", "Bytownite", ColorTools.ToUnityColor(0, 176, 204));
        public static Mineral Anorthite => new("Xx", "Anorthite", ColorTools.ToUnityColor(0, 0, 204));
        public static Mineral Phlogopite => new("Xx", "Phlogopite", ColorTools.ToUnityColor(204, 153, 0));
        public static Mineral Annite => new("Xx", "Annite", ColorTools.ToUnityColor(204, 51, 0));
        public static Mineral FeMuscovite => new("Xx", "Fe-Muscovite", ColorTools.ToUnityColor(221, 160, 221));
        public static Mineral Paragonite => new("Xx", "Paragonite", ColorTools.ToUnityColor(234, 220, 92));
        public static Mineral MuscoviteIllite => new("Xx", "Muscovite Illite", ColorTools.ToUnityColor(0, 146, 0));
        public static Mineral Clinochlore => new("Xx", "Clinochlore", ColorTools.ToUnityColor(230, 230, 0));
        public static Mineral Chamosite => new("Xx", "Chamosite", ColorTools.ToUnityColor(120, 120, 0));
        public static Mineral Berthierine => new("Xx", "Berthierine", ColorTools.ToUnityColor(244, 164, 96));
        public static Mineral IlliteSmectite => new("Xx", "Illite Smectite", ColorTools.ToUnityColor(84, 102, 118));
        public static Mineral Montmorillonite => new("Xx", "Montmorillonite", ColorTools.ToUnityColor(245, 222, 179));
        public static Mineral Nontronite => new("Xx", "Nontronite", ColorTools.ToUnityColor(192, 192, 9));
        public static Mineral Saponite => new("Xx", "Saponite", ColorTools.ToUnityColor(189, 183, 107));
        public static Mineral Beidellite => new("Xx", "Beidellite", ColorTools.ToUnityColor(146, 168, 0));
        public static Mineral Stevensite => new("Xx", "Stevensite", ColorTools.ToUnityColor(238, 232, 170));
        public static Mineral Vermiculite => new("Xx", "Vermiculite", ColorTools.ToUnityColor(222, 184, 135));
        public static Mineral Palygorskite => new("Xx", "Palygorskite", ColorTools.ToUnityColor(171, 153, 0));
        public static Mineral Sepiolite => new("Xx", "Sepiolite", ColorTools.ToUnityColor(102, 205, 170));
        public static Mineral SideriteMagnesite => new("Xx", "Siderite Magnesite", ColorTools.ToUnityColor(140, 128, 133));
        public static Mineral FeTiOxides => new("Xx", "Fe-Ti-Oxides", ColorTools.ToUnityColor(255, 255, 0));
        public static Mineral Ilmenite => new("Xx", "Ilmenite", ColorTools.ToUnityColor(255, 128, 0));
        public static Mineral Ulvospinel => new("Xx", "Ulvospinel", ColorTools.ToUnityColor(255, 165, 0));
        public static Mineral BariteCelestine => new("Xx", "Barite Celestine", ColorTools.ToUnityColor(128, 64, 192));
        public static Mineral Sylvite => new("Xx", "Sylvite", ColorTools.ToUnityColor(255, 192, 255));
        public static Mineral Dravite => new("Xx", "Dravite", ColorTools.ToUnityColor(30, 240, 30));
        public static Mineral DraviteSchorl => new("Xx", "Dravite Schorl", ColorTools.ToUnityColor(0, 176, 80));
        public static Mineral Schorl => new("Xx", "Schorl", ColorTools.ToUnityColor(0, 128, 0));
        public static Mineral Elbaite => new("Xx", "Elbaite", ColorTools.ToUnityColor(198, 224, 180));
        public static Mineral Almandine => new("Xx", "Almandine", ColorTools.ToUnityColor(178, 34, 34));
        public static Mineral Spessartine => new("Xx", "Spessartine", ColorTools.ToUnityColor(255, 69, 0));
        public static Mineral Pyrope => new("Xx", "Pyrope", ColorTools.ToUnityColor(255, 127, 80));
        public static Mineral Grossular => new("Xx", "Grossular", ColorTools.ToUnityColor(150, 230, 150));
        public static Mineral Andradite => new("Xx", "Andradite", ColorTools.ToUnityColor(140, 180, 50));
        public static Mineral Uvarovite => new("Xx", "Uvarovite", ColorTools.ToUnityColor(60, 179, 113));
        public static Mineral Epidote => new("Xx", "Epidote", ColorTools.ToUnityColor(0, 255, 0));
        public static Mineral Zoisite => new("Xx", "Zoisite", ColorTools.ToUnityColor(230, 230, 250));
        public static Mineral Piemontite => new("Xx", "Piemontite", ColorTools.ToUnityColor(255, 99, 71));
        public static Mineral Allanite => new("Xx", "Allanite", ColorTools.ToUnityColor(128, 64, 0));
        public static Mineral KyaniteSillimaniteAndalusite => new("Xx", "Kyanite-Sillimanite-Andalusite", ColorTools.ToUnityColor(173, 216, 230));
        public static Mineral Staurolite => new("Xx", "Staurolite", ColorTools.ToUnityColor(128, 64, 64));
        public static Mineral Topaz => new("Xx", "Topaz", ColorTools.ToUnityColor(175, 238, 238));
        public static Mineral Augite => new("Xx", "Augite", ColorTools.ToUnityColor(255, 50, 150));
        public static Mineral Diopside => new("Xx", "Diopside", ColorTools.ToUnityColor(255, 204, 255));
        public static Mineral DiopsideHedenbergite => new("Xx", "Diopside Hedenbergite", ColorTools.ToUnityColor(255, 102, 255));
        public static Mineral Hedenbergite => new("Xx", "Hedenbergite", ColorTools.ToUnityColor(204, 0, 102));
        public static Mineral Aegirine => new("Xx", "Aegirine", ColorTools.ToUnityColor(255, 80, 80));
        public static Mineral Hornblende => new("Xx", "Hornblende", ColorTools.ToUnityColor(255, 255, 102));
        public static Mineral Tremolite => new("Xx", "Tremolite", ColorTools.ToUnityColor(191, 143, 0));
        public static Mineral Actinolite => new("Xx", "Actinolite", ColorTools.ToUnityColor(204, 102, 0));
        public static Mineral Anthophyllite => new("Xx", "Anthophyllite", ColorTools.ToUnityColor(255, 204, 0));
        public static Mineral Glaucophane => new("Xx", "Glaucophane", ColorTools.ToUnityColor(204, 255, 255));
        public static Mineral Riebeckite => new("Xx", "Riebeckite", ColorTools.ToUnityColor(0, 51, 153));
        public static Mineral Pargasite => new("Xx", "Pargasite", ColorTools.ToUnityColor(51, 204, 255));
        public static Mineral Enstatite => new("Xx", "Enstatite", ColorTools.ToUnityColor(240, 220, 240));
        public static Mineral Orthopyroxene => new("Xx", "Orthopyroxene", ColorTools.ToUnityColor(150, 83, 169));
        public static Mineral Ferrosillite => new("Xx", "Ferrosillite", ColorTools.ToUnityColor(80, 0, 80));
        public static Mineral Talc => new("Xx", "Talc", ColorTools.ToUnityColor(152, 251, 152));
        public static Mineral Antigorite => new("Xx", "Antigorite", ColorTools.ToUnityColor(58, 77, 19));
        public static Mineral LizarditeChrysotile => new("Xx", "Lizardite-Chrysotile", ColorTools.ToUnityColor(204, 255, 204));
        public static Mineral Forsterite => new("Xx", "Forsterite", ColorTools.ToUnityColor(200, 255, 140));
        public static Mineral Fayalite => new("Xx", "Fayalite", ColorTools.ToUnityColor(76, 101, 25));
        public static Mineral Cordierite => new("Xx", "Cordierite", ColorTools.ToUnityColor(216, 191, 216));
        public static Mineral Chloritoid => new("Xx", "Chloritoid", ColorTools.ToUnityColor(128, 128, 0));
        public static Mineral Thorite => new("Xx", "Thorite", ColorTools.ToUnityColor(220, 20, 60));
        public static Mineral Magnesiochromite => new("Xx", "Magnesiochromite", ColorTools.ToUnityColor(255, 155, 255));
        public static Mineral Chromite => new("Xx", "Chromite", ColorTools.ToUnityColor(100, 0, 100));
        public static Mineral ChromiteSpinel => new("Xx", "Chromite Spinel", ColorTools.ToUnityColor(160, 0, 160));
        public static Mineral Spinel => new("Xx", "Spinel", ColorTools.ToUnityColor(255, 70, 255));
        public static Mineral Hercynite => new("Xx", "Hercynite", ColorTools.ToUnityColor(119, 80, 169));
        public static Mineral Gahnite => new("Xx", "Gahnite", ColorTools.ToUnityColor(0, 250, 154));
        public static Mineral Cassiterite => new("Xx", "Cassiterite", ColorTools.ToUnityColor(132, 127, 167));
        public static Mineral Corundum => new("Xx", "Corundum", ColorTools.ToUnityColor(79, 40, 183));
        public static Mineral Baddeleyite => new("Xx", "Baddeleyite", ColorTools.ToUnityColor(255, 128, 255));
        public static Mineral Perovskite => new("Xx", "Perovskite", ColorTools.ToUnityColor(205, 92, 92));
        public static Mineral HollanditeCoronadite => new("Xx", "Hollandite Coronadite", ColorTools.ToUnityColor(99, 182, 165));
        public static Mineral Monazite => new("Xx", "Monazite", ColorTools.ToUnityColor(0, 168, 255));
        public static Mineral Xenotime => new("Xx", "Xenotime", ColorTools.ToUnityColor(0, 255, 153));
        public static Mineral Florencite => new("Xx", "Florencite", ColorTools.ToUnityColor(135, 206, 235));
        public static Mineral Chalcopyrite => new("Xx", "Chalcopyrite", ColorTools.ToUnityColor(222, 143, 0));
        public static Mineral CuSulphides => new("Xx", "Cu-Sulphides", ColorTools.ToUnityColor(0, 191, 255));
        public static Mineral Sphalerite => new("Xx", "Sphalerite", ColorTools.ToUnityColor(0, 0, 255));
        public static Mineral Galena => new("Xx", "Galena", ColorTools.ToUnityColor(255, 0, 102));
        public static Mineral Pentlandite => new("Xx", "Pentlandite", ColorTools.ToUnityColor(165, 0, 33));
        public static Mineral Gibbsite => new("Xx", "Gibbsite", ColorTools.ToUnityColor(218, 165, 32));
        public static Mineral Scheelite => new("Xx", "Scheelite", ColorTools.ToUnityColor(127, 255, 212));
        public static Mineral Halotrichite => new("Xx", "Halotrichite", ColorTools.ToUnityColor(200, 220, 0));
        public static Mineral Schwertmannite => new("Xx", "Schwertmannite", ColorTools.ToUnityColor(190, 200, 0));
        public static Mineral Aluminium => new("Xx", "Aluminium", ColorTools.ToUnityColor(176, 196, 222));
        public static Mineral Copper => new("Xx", "Copper", ColorTools.ToUnityColor(255, 192, 128));
        public static Mineral Steel => new("Xx", "Steel", ColorTools.ToUnityColor(242, 242, 242));
        public static Mineral OtherPhasesBLS => new("Xx", "Other Phases BLS", ColorTools.ToUnityColor(211, 211, 211));
        public static Mineral LowConfidence => new("Xx", "Low Confidence", ColorTools.ToUnityColor(128, 128, 128));

        /// <summary>
        /// Groups built this way pass only Mineral arguments through target-typed new. The same
        /// mineral can be passed first and again later, as KFeldspar is here. Each read rebuilds
        /// the group and every mineral in it.
        /// </summary>
        public static MineralGroup KFeldsparGroup => new(KFeldspar, Anorthoclase, KFeldspar);

        /// <summary>
        /// This constructor takes an explicit name, a member array and a colour. The name is the
        /// same text the AndesineAnorthite mineral passes, yet that mineral is not a member;
        /// TryParseByName's asGroup flag chooses between the two.
        /// </summary>
        public static MineralGroup AndesineAnorthiteGroup => new MineralGroup(
            "Andesine Anorthite",
            new[] { Andesine, Labradorite, Bytownite, Anorthite },
            ColorTools.ToUnityColor(0, 192, 192)
            );

        public static MineralGroup BiotiteGroup => new(Biotite, Phlogopite, Biotite, Annite);

        public static MineralGroup MuscoviteGroup => new(Muscovite, Muscovite, FeMuscovite, Paragonite);

        public static MineralGroup IlliteGroup => new(Illite, MuscoviteIllite, Illite);

        public static MineralGroup ChloriteGroup => new(Chlorite, Clinochlore, Chlorite, Chamosite, Berthierine);

        public static MineralGroup SmectiteGroup => new(Smectite, IlliteSmectite, Montmorillonite, Nontronite, Saponite,
            Beidellite, Stevensite, Vermiculite, Palygorskite, Sepiolite);

        public static MineralGroup AnkeriteGroup => new(Ankerite, Ankerite, Kutnohorite);

        public static MineralGroup SideriteGroup => new(Siderite, Siderite, SideriteMagnesite, Magnesite, Rhodochrosite);

        /// <summary>
        /// Membership is not exclusive. Goethite is in this group, is listed alone in All, and is
        /// also a member of XrdStandards.TotalOtherGroup, so one mineral can count under several
        /// groups.
        /// </summary>
        public static MineralGroup FeOxidesGroup => new(FeOxides, FeOxides, FeTiOxides, Ilmenite, Ulvospinel, Goethite);

        public static MineralGroup BariteGroup => new(Barite, Barite, BariteCelestine, Celestine);

        public static MineralGroup HaliteGroup => new(Halite, Halite, Sylvite);

        /// <summary>
        /// Catch-all group whose members include minerals that also appear elsewhere, such as
        /// Titanite, Olivine, Zeolites and Fluorite. Its name text is shared with the OtherPhases
        /// mineral, which itself is not a member.
        /// </summary>
        public static MineralGroup OtherPhasesGroup => new MineralGroup(
            "Other Phases",
            new[]
            {
                Dravite, DraviteSchorl, Schorl, Elbaite, Almandine, Spessartine, Pyrope, Grossular, Andradite, Uvarovite,
                Epidote, Zoisite, Piemontite, Allanite, Titanite, KyaniteSillimaniteAndalusite, Staurolite, Topaz, Augite,
                Diopside, DiopsideHedenbergite, Hedenbergite, Aegirine, Hornblende, Tremolite, Actinolite, Anthophyllite,
                Glaucophane, Riebeckite, Pargasite, Enstatite, Orthopyroxene, Ferrosillite, Talc, Antigorite, LizarditeChrysotile,
                Forsterite, Olivine, Fayalite, Cordierite, Chloritoid, Thorite, Zeolites, Magnesiochromite, Chromite,
                ChromiteSpinel, Spinel, Hercynite, Gahnite, Cassiterite, Corundum, Baddeleyite, Perovskite,
                HollanditeCoronadite, Monazite, Xenotime, Florencite, Chalcopyrite, CuSulphides, Sphalerite, Galena,
                Pentlandite, Gibbsite, Fluorite, Scheelite, Jarosite, Halotrichite, Schwertmannite, Aluminium, Copper, Steel,
                OtherPhasesBLS
            },
            ColorTools.ToUnityColor(211, 211, 211)
        );

        public static MineralGroup UnclassifiedGroup => new(Unclassified, LowConfidence, Unclassified);

        /// <summary>
        /// Inside this nested class, unqualified names such as Zircon resolve to the outer
        /// Mineralogy properties. Its groups are absent from All and AllGroups, so neither TryParse
        /// method can return them.
        /// </summary>
        public static class QemscanStandards
        {
            /// <summary>
            /// Mixes single minerals and groups in one Mineral array, so code iterating it receives
            /// groups typed as Mineral and must check the runtime type to reach their members.
            /// TourmalineGroup and the other groups stand in for their species here, while Ilmenite
            /// and Ulvospinel appear singly.
            /// </summary>
            public static Mineral[] HeavyMinerals => new[]
            {
                Zircon, Ilmenite, Ulvospinel, TourmalineGroup, GarnetGroup, EpidoteGroup, Titanite, KyaniteSillimaniteAndalusite,
                Staurolite, Topaz, ClinopyroxeneGroup, AmphiboleGroup, OrthopyroxeneGroup, OlivineGroup, Cordierite, Chloritoid,
                Thorite, ChromiteGroup, ChromiteSpinel, Spinel, Hercynite, Gahnite, Cassiterite, Corundum, Baddeleyite, Perovskite,
                Monazite, Xenotime, Sphalerite
            };

            public static MineralGroup TourmalineGroup => new MineralGroup(
                "Tourmaline",
                new[] { Dravite, DraviteSchorl, Schorl, Elbaite },
                ColorTools.ToUnityColor(0, 176, 80));

            public static MineralGroup GarnetGroup => new(Garnet, Almandine, Spessartine, Pyrope, Grossular, Andradite, Uvarovite);

            public static MineralGroup EpidoteGroup => new(Epidote, Epidote, Zoisite, Piemontite, Allanite);

            /// <summary>
            /// The group colour repeats DiopsideHedenbergite's own colour (255, 102, 255).
            /// </summary>
            public static MineralGroup ClinopyroxeneGroup => new MineralGroup(
                "Clinopyroxene",
                new[]
                {
                    Diopside,
                    DiopsideHedenbergite,
                    Hedenbergite,
                    Aegirine,
                },
                ColorTools.ToUnityColor(255, 102, 255));

            public static MineralGroup AmphiboleGroup => new(Amphiboles, Hornblende, Tremolite, Actinolite, Anthophyllite,
                Glaucophane, Riebeckite, Pargasite);

            public static MineralGroup OrthopyroxeneGroup => new(Orthopyroxene, Enstatite, Orthopyroxene, Ferrosillite);

            public static MineralGroup OlivineGroup => new(Olivine, Forsterite, Olivine, Fayalite);

            public static MineralGroup ChromiteGroup => new(Chromite, Magnesiochromite, Chromite);
        }

        /// <summary>
        /// Each ReGroup array collects minerals or groups into one category, and several hold a
        /// single element. GetDescription supplies text by Name for entries in these lists.
        /// </summary>
        public static class XrdStandards
        {
            /// <summary>
            /// Here AdditionalMinerals resolves to the nested XrdStandards.AdditionalMinerals, not
            /// the outer gray one, because a member of the nested class is found first. Amorphous
            /// has no nested counterpart, so it comes from Mineralogy.
            /// </summary>
            public static Mineral[] TotalMineralsReGroup => new[] { TotalSilicatesGroup, TotalCarbonitesGroup, TotalClays, TotalOtherGroup, AdditionalMinerals, Amorphous };
            public static Mineral[] QuartzReGroup => new[] { Quartz };
            public static Mineral[] FeldsparsReGroup => new[] { KFeldspar, Plagioclase };
            public static Mineral[] SilicaReGroup => new[] { OpalineSilica };
            public static Mineral[] AmorphousReGroup => new[] { Amorphous };
            public static Mineral[] CarbonatesReGroup => new[] { TotalCarbonitesGroup };
            public static Mineral[] EvaporitesReGroup => new[] { Anhydrite, Gypsum, Halite };
            /// <summary>
            /// The Mineralogy prefix reaches the outer properties. Olivine and Titanite resolve
            /// there without it, because XrdStandards declares no members by those names.
            /// </summary>
            public static Mineral[] HeavyMineralsReGroup => new[] { Mineralogy.Amphiboles, Mineralogy.Epidote, Mineralogy.Garnet, Olivine, Mineralogy.Pyroxenes, Titanite };
            public static Mineral[] OtherMineralsReGroup => new[] { TotalOtherGroup };
            /// <summary>
            /// Calcite and Magnesite are also members of TotalCarbonitesGroup, which
            /// CarbonatesReGroup holds, so one mineral can sit under more than one ReGroup array.
            /// </summary>
            public static Mineral[] CasingMineralsReGroup => new[] { Brownmillerite, Calcite, Ettringite, Hydrocalumite, Magnesite, Portlandite };

            /// <summary>
            /// Entries that exist only in this class and have no single-mineral counterpart in
            /// Mineralogy. All reaches them through the XrdStandards prefix, and OtherHalides,
            /// OtherOxides and OtherSulphides are also folded into TotalOtherGroup.
            /// </summary>
            public static Mineral TotalClays => new("", "Total Clay", new Color(0.42f, 0.56f, 0.15f));
            public static Mineral OtherHalides => new("", "Other Halides", new Color(0.65f, 0.56f, 0.56f));
            public static Mineral OtherOxides => new("", "Other Oxides", Color.gray);
            public static Mineral OtherSulphides => new("", "Other Sulphides", new Color(0.96f, 0.89f, 0.69f));
            public static Mineral AdditionalMinerals => new("", "Additional Minerals", Color.white);

            /// <summary>
            /// Nine members, the same set that QuartzReGroup, FeldsparsReGroup, SilicaReGroup and
            /// HeavyMineralsReGroup hold together, except that HeavyMineralsReGroup also lists
            /// Epidote.
            /// </summary>
            public static MineralGroup TotalSilicatesGroup => new MineralGroup(
                "Total Silicates", new[]
                {
                    Quartz, KFeldspar, Plagioclase, OpalineSilica, Amphiboles, Garnet, Olivine, Pyroxenes, Titanite
                }, ColorTools.ToUnityColor(255, 207, 87));
            /// <summary>
            /// Unlike TotalOtherGroup, its members keep the order written here.
            /// </summary>
            public static MineralGroup TotalCarbonitesGroup => new MineralGroup(
                "Total Carbonates", new[]
                {
                    Calcite, Dolomite, Aragonite, Kutnohorite, Magnesite, Rhodochrosite, Siderite
                }, new Color(0.59f, 0.59f, 1f));

            /// <summary>
            /// The only group in this class with a block getter, because its members are sorted
            /// before the group is built.
            /// </summary>
            public static MineralGroup TotalOtherGroup
            {
                get
                {
                    // OrderBy sorts by Name with the default, culture-aware string comparer and
                    // keeps equal keys in their written order. ToArray fixes the sorted order
                    // before the group is created, so the order written above has no effect.
                    var list = new[]
                        {
                        Anhydrite, Gypsum, Halite, Zeolites, Anatase, Apatite, Barite, Bassanite, Brownmillerite, Celestine,
                        Ettringite, Fluorite, Goethite, Hematite, Hydrocalumite, Jarosite, Magnetite, Marcasite, Portlandite, Pyrite,
                        Rutile, OtherHalides, OtherOxides, OtherSulphides
                    }.OrderBy(m => m.Name).ToArray();

                    // Each read re-creates all 24 members and repeats the sort before building the
                    // group.
                    return new MineralGroup("Total Other Minerals", list, ColorTools.ToUnityColor(128, 0, 0));
                }
            }

            /// <summary>
            /// Returns fixed help text for a mineral or group chosen by its Name; a null mineral
            /// throws NullReferenceException when Name is read.
            /// </summary>
            public static string GetDescription(Mineral mineral)
            {
                // Each key must equal Name exactly, including case; any other name, and a null
                // Name, falls through to the discard and yields "Info tba". Example: a mineral
                // named "Calcite" gets the Calcite text, while "calcite" gets "Info tba". Both
                // AdditionalMinerals entries receive the same text, because only Name is checked.
                return mineral.Name switch
                {
                    "Total Silicates" => "Include Quartz, Feldspars, Heavy Minerals, Silica",
                    "Total Carbonates" => "Include Calcite, Dolomite, Aragonite, Kutnohorite, Magnesite, Rhodochrosite, Siderite",
                    "Total Clays" => "Phyllosilicate group minerals, often called clay minerals",
                    "Additional Minerals" => "Totaled minerals not covered by mineral list or mineral groups, could also contain Graphite from LCM",
                    "K-Feldspar" => "Alkali feldspar group minerals",
                    "Plagioclase" => "Plagioclase group minerals",
                    "Opaline Silica" => "Christobalite and Tridymite structured silica.",
                    "Amorphous" => "Amorphous material consists of all material without cell like crystalline structure. Such as glass, organic content and other amorphous materials. The quantity also includes any errors in under quantified/not quantified materials.",
                    "Calcite" => "Calcite and Mg-Calcite. Common mineral, but also associated with casing cement",
                    "Dolomite" => "MgCaCo3, including Fe substitution in a solid solution Dolomite-Ankerite",
                    "Aragonite" => "Low-temperature polymorph of Calcite, often organic origin.",
                    "Kutnohorite" => "Ca-Mn carbonate",
                    "Magnesite" => "Associated with casing cement",
                    "Amphibole" => "Amphibole group minerals",
                    "Epidote" => "Epidote group monerals",
                    "Garnet" => "Total Garnet group minerals",
                    "Olivine" => "Olivine group minerals",
                    "Pyroxene" => "Pyroxene group minerals",
                    "Zeolite" => "Zeolite group minerals",
                    "Apatite" => "Apatite group minerals",
                    "Barite" => "Drilling mud associated mineral",
                    "Brownmillerite" => "Mineral found in casing cement",
                    "Ettringite" => "Mineral found in casing cement",
                    "Hydrocalumite" => "Mineral found in casing cement",
                    "Jarosite" => "Jarosite and Natrojaorsite",
                    "Portlandite" => "Mineral found in casing cement",
                    "Other Halides" => "Other Halide group minerals not found in mineral list",
                    "Other Oxides" => "Other Oxides, ex Gibbsite and Ilmenite",
                    "Other Sulphides" => "Other Sulphide group minerals not found in mineral list",
                    _ => "Info tba"
                };
            }
        }
    }
}
