/*
 * Holds two lookup tables typed in by hand that link well-top unit names to age labels and back.
 * The constructor fills both from literal assignments. Neither table is computed from the other,
 * so an entry changed in one has to be mirrored in the other by hand. Each value is a single
 * string holding a list separated by comma and space, not a collection, so a consumer must split
 * it before matching its parts against the other table's keys.
 */
using System.Collections.Generic;

namespace Dorvorio.Core.Stratigraphy
{
    /// <summary>
    /// This class builds two dictionaries
    /// welltopsChrono: key = welltop name, value = chronostratigraphy (stage name e.g. Permian)
    /// chronoWelltops: key = chronostratigraphy (stage name e.g. Permian), value = welltop name
    /// </summary>
    public class WelltopChronostratigraphy
    {
        /// <summary>
        /// Keys are exact uppercase names, including letters such as Å and Ø. The default string
        /// comparer is ordinal and case-sensitive, so "Brent GP" does not find "BRENT GP", and
        /// reading a missing key through the indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> welltopsChrono = new Dictionary<string, string>();
        /// <summary>
        /// A formation that spans several intervals is listed under each of them, so many names
        /// recur across keys; e.g. HUGIN FM appears under LATE JURASSIC, MIDDLE JURASSIC and
        /// JURASSIC.
        /// </summary>
        private Dictionary<string, string> chronoWelltops = new Dictionary<string, string>();

        /// <summary>
        /// Both tables are filled at once here. The two initializers don't read each other, so
        /// their order has no effect.
        /// </summary>
        public WelltopChronostratigraphy()
        {
            InitializeWelltopChrono();
            InitializeChronoWelltops();
        }

        /// <summary>
        /// Entries run in alphabetical order of name, which is only for reading. Every key here is
        /// assigned once.
        /// </summary>
        private void InitializeWelltopChrono()
        {
            welltopsChrono["ADVENTDALEN GP"] = "JURASSIC";
            welltopsChrono["AMUNDSEN FM"] = "EARLY JURASSIC";
            welltopsChrono["BALDER FM"] = "PALEOCENE, EOCENE";
            welltopsChrono["BASEMENT"] = "PRE-DEVONIAN, SILURIAN";
            welltopsChrono["BRENT GP"] = "MIDDLE JURASSIC";
            // The placeholder is not an age label. chronoWelltops has no such key and lists BRYGGE
            // FM under no label, so this name can be reached only from this table.
            welltopsChrono["BRYGGE FM"] = "<unresolved>"; // Warning! Could mean either: 'Late Oligocene, Early Miocene' or 'Early Oligocene, Early Miocene'
            welltopsChrono["BRYNE FM"] = "EARLY JURASSIC, MIDDLE JURASSIC";
            welltopsChrono["BURTON FM"] = "EARLY JURASSIC";
            welltopsChrono["BÅT GP"] = "EARLY JURASSIC";
            welltopsChrono["COOK FM"] = "EARLY JURASSIC";
            welltopsChrono["CROMER KNOLL GP"] = "EARLY CRETACEOUS";
            welltopsChrono["DRAKE FM"] = "EARLY JURASSIC, MIDDLE JURASSIC";
            welltopsChrono["DRAUPNE FM"] = "LATE JURASSIC";
            welltopsChrono["DUNLIN GP"] = "EARLY JURASSIC";
            welltopsChrono["EIRIKSSON FM"] = "EARLY JURASSIC";
            welltopsChrono["EKOFISK FM"] = "PALEOCENE";
            welltopsChrono["ETIVE FM"] = "MIDDLE JURASSIC";
            welltopsChrono["FARSUND FM"] = "LATE JURASSIC";
            welltopsChrono["FENSFJORD FM"] = "MIDDLE JURASSIC";
            welltopsChrono["FRIGG FM"] = "EOCENE";
            welltopsChrono["FRUHOLMEN FM"] = "LATE TRIASSIC";
            welltopsChrono["GARN FM"] = "MIDDLE JURASSIC";
            welltopsChrono["GASSUM FM"] = "EARLY JURASSIC, LATE TRIASSIC";
            // A value may name a period together with its subdivisions, as here, so matching any
            // one part finds the unit at both the period and the epoch level.
            welltopsChrono["GREY BEDS (INFORMAL)"] = "TRIASSIC, EARLY TRIASSIC, LATE TRIASSIC";
            welltopsChrono["HARDRÅDE FM"] = "LATE CRETACEOUS";
            welltopsChrono["HAUGESUND FM"] = "LATE JURASSIC";
            welltopsChrono["HAVERT FM"] = "EARLY TRIASSIC";
            welltopsChrono["HEATHER FM"] = "MIDDLE JURASSIC, LATE JURASSIC";
            welltopsChrono["HEGRE GP"] = "TRIASSIC, MIDDLE TRIASSIC, LATE TRIASSIC";
            welltopsChrono["HEIMDAL FM"] = "PALEOCENE, LATE PALEOCENE";
            welltopsChrono["HEKKINGEN FM"] = "LATE JURASSIC";
            welltopsChrono["HERMOD FM"] = "PALEOCENE";
            welltopsChrono["HIDRA FM"] = "LATE CRETACEOUS";
            welltopsChrono["HOD FM"] = "EARLY CRETACEOUS, LATE CRETACEOUS";
            // Labels inside a value are not in time order; here MIOCENE comes before EOCENE and
            // OLIGOCENE. TERTIARY has no key in chronoWelltops, so a reverse lookup of each part
            // must allow for a miss.
            welltopsChrono["HORDALAND GP"] = "MIOCENE, EOCENE, OLIGOCENE, TERTIARY";
            welltopsChrono["HUGIN FM"] = "MIDDLE JURASSIC, LATE JURASSIC, JURASSIC";
            welltopsChrono["ILE FM"] = "MIDDLE JURASSIC";
            welltopsChrono["INTRA DRAUPNE FM SS"] = "LATE JURASSIC";
            welltopsChrono["ISBJØRN FM"] = "PERMIAN";
            welltopsChrono["JORSALFARE FM"] = "LATE CRETACEOUS, PALEOCENE";
            welltopsChrono["KAPP TOSCANA GP"] = "MIDDLE JURASSIC";
            welltopsChrono["KLAPPMYSS FM"] = "EARLY TRIASSIC, TRIASSIC";
            welltopsChrono["KOBBE FM"] = "MIDDLE TRIASSIC, TRIASSIC";
            welltopsChrono["KOLMULE FM"] = "EARLY CRETACEOUS";
            welltopsChrono["KROSSFJORD FM"] = "MIDDLE JURASSIC";
            welltopsChrono["KVEITE FM"] = "LATE CRETACEOUS";
            welltopsChrono["KVITNOS FM"] = "LATE CRETACEOUS";
            welltopsChrono["KYRRE FM"] = "LATE CRETACEOUS";
            welltopsChrono["LANGE FM"] = "CRETACEOUS, EARLY CRETACEOUS, LATE CRETACEOUS";
            welltopsChrono["LISTA FM"] = "PALEOCENE, LATE PALEOCENE";
            welltopsChrono["LOMVI FM"] = "TRIASSIC, EARLY TRIASSIC";
            welltopsChrono["LUNDE FM"] = "TRIASSIC, LATE TRIASSIC";
            welltopsChrono["LYR FM"] = "EARLY CRETACEOUS";
            welltopsChrono["LYSING FM"] = "LATE CRETACEOUS";
            welltopsChrono["MANDAL FM"] = "EARLY CRETACEOUS";
            welltopsChrono["MELKE FM"] = "MIDDLE JURASSIC, LATE JURASSIC";
            welltopsChrono["NANSEN FM"] = "EARLY JURASSIC";
            welltopsChrono["NANSEN MBR"] = "EARLY JURASSIC";
            welltopsChrono["NAUST FM"] = "PLIOCENE";
            welltopsChrono["NESS FM"] = "MIDDLE JURASSIC";
            welltopsChrono["NISE FM"] = "LATE CRETACEOUS";
            // NO FORMAL NAME and NO GROUP DEFINED are catch-all names rather than single units, so
            // their values join intervals far apart, here from the Carboniferous to the Paleocene.
            welltopsChrono["NO FORMAL NAME"] = "EARLY CARBONIFEROUS, CARBONIFEROUS, EARLY CRETACEOUS, EARLY TRIASSIC, PALEOCENE";
            welltopsChrono["NO GROUP DEFINED"] = "DEVONIAN, CARBONIFEROUS, LATE PERMIAN, TRIASSIC, LATE TRIASSIC, EARLY JURASSIC, PRE-PERMIAN";
            welltopsChrono["NORDLAND GP"] = "PLIOCENE, MIOCENE, LATE PLIOCENE";
            welltopsChrono["NORDMELA FM"] = "EARLY JURASSIC";
            welltopsChrono["NOT FM"] = "MIDDLE JURASSIC";
            welltopsChrono["OSEBERG FM"] = "MIDDLE JURASSIC";
            welltopsChrono["RANNOCH FM"] = "MIDDLE JURASSIC";
            welltopsChrono["RATTRAY FM"] = "MIDDLE JURASSIC";
            welltopsChrono["RAUDE FM"] = "EARLY JURASSIC";
            welltopsChrono["RED BEDS (INFORMAL)"] = "LATE TRIASSIC, TRIASSIC, MIDDLE TRIASSIC";
            welltopsChrono["ROR FM"] = "EARLY JURASSIC";
            welltopsChrono["ROTLIEGEND GP"] = "EARLY PERMIAN, PERMIAN";
            welltopsChrono["RØDBY FM"] = "EARLY CRETACEOUS";
            welltopsChrono["RØYE FM"] = "LATE PERMIAN, PERMIAN";
            welltopsChrono["SELE FM"] = "PALEOCENE";
            welltopsChrono["SHETLAND GP"] = "LATE CRETACEOUS";
            welltopsChrono["SKADE FM"] = "MIOCENE";
            welltopsChrono["SKAGERRAK FM"] = "MIDDLE TRIASSIC, LATE TRIASSIC, TRIASSIC";
            welltopsChrono["SLEIPNER FM"] = "MIDDLE JURASSIC";
            welltopsChrono["SMITH BANK FM"] = "TRIASSIC, EARLY TRIASSIC, LATE TRIASSIC";
            welltopsChrono["SNADD FM"] = "MIDDLE TRIASSIC, LATE TRIASSIC, TRIASSIC";
            welltopsChrono["SOGNEFJORD FM"] = "LATE JURASSIC";
            welltopsChrono["SOLA FM"] = "EARLY CRETACEOUS";
            welltopsChrono["SOTBAKKEN GP"] = "LATE PALEOCENE";
            welltopsChrono["SPEKK FM"] = "LATE JURASSIC";
            welltopsChrono["SPRINGAR FM"] = "LATE CRETACEOUS";
            welltopsChrono["STATFJORD GP"] = "LATE TRIASSIC, EARLY JURASSIC, TRIASSIC";
            welltopsChrono["STØ FM"] = "EARLY JURASSIC, MIDDLE JURASSIC";
            welltopsChrono["TARBERT FM"] = "MIDDLE JURASSIC";
            welltopsChrono["TEIST FM (INFORMAL)"] = "EARLY TRIASSIC, MIDDLE TRIASSIC, LATE TRIASSIC, TRIASSIC";
            welltopsChrono["TEMPELFJORDEN GP"] = "PERMIAN";
            welltopsChrono["TILJE FM"] = "EARLY JURASSIC";
            welltopsChrono["TOFTE FM"] = "EARLY JURASSIC";
            // CAMPANIAN is a finer, stage-level label than the rest and has no key in
            // chronoWelltops, so reverse lookups should use TryGetValue rather than the indexer.
            welltopsChrono["TOR FM"] = "CAMPANIAN, LATE CRETACEOUS";
            welltopsChrono["TORSK FM"] = "PALEOCENE";
            welltopsChrono["TRYGGVASON FM"] = "LATE CRETACEOUS";
            welltopsChrono["TUBÅEN FM"] = "EARLY JURASSIC, LATE TRIASSIC";
            welltopsChrono["TY FM"] = "PALEOCENE";
            welltopsChrono["TYNE GP"] = "LATE JURASSIC";
            welltopsChrono["UGLE FM"] = "LATE CARBONIFEROUS";
            welltopsChrono["ULA FM"] = "LATE JURASSIC";
            welltopsChrono["UNDEFINED GP"] = "CARBONIFEROUS, EARLY PERMIAN, PERMIAN";
            welltopsChrono["UTSIRA FM"] = "MIOCENE";
            welltopsChrono["VESTLAND GP"] = "TRIASSIC, MIDDLE JURASSIC";
            welltopsChrono["VIDAR FM"] = "PALEOCENE";
            welltopsChrono["VIKING GP"] = "LATE JURASSIC";
            welltopsChrono["VÅLE FM"] = "PALEOCENE";
            // Names with Ø and Å are sorted after Z, and ordinal matching compares their exact
            // code points. An input whose Å is written as A plus a combining ring won't match, so
            // such input may need Unicode normalization first.
            welltopsChrono["ZECHSTEIN GP"] = "LATE PERMIAN, PERMIAN";
            welltopsChrono["ØRN FM"] = "LATE CARBONIFEROUS, EARLY PERMIAN";
            welltopsChrono["ØRRET FM"] = "LATE PERMIAN";
            welltopsChrono["ÅRE FM"] = "LATE TRIASSIC, EARLY JURASSIC";
            welltopsChrono["ÅSGARD FM"] = "EARLY CRETACEOUS";
        }

        /// <summary>
        /// Entries are set with the indexer, so a repeated key replaces the earlier value instead
        /// of throwing as Add would. The value kept for a label is the one from whichever
        /// assignment runs last.
        /// </summary>
        private void InitializeChronoWelltops()
        {
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops[""] = ""; 
            // INDETERMINATE, HOLOCENE and PLEISTOCENE appear in no welltopsChrono value, so these
            // labels can be reached only from this side.
            chronoWelltops["INDETERMINATE"] = ""; 
            chronoWelltops[""] = ""; 
            chronoWelltops["HOLOCENE"] = ""; 
            chronoWelltops["PLEISTOCENE"] = "";
            // Keys run from youngest to oldest only for reading; Dictionary does not promise to
            // enumerate in that order.
            chronoWelltops["LATE PLIOCENE"] = "NORDLAND GP"; 
            chronoWelltops["PLIOCENE"] = "NAUST FM, NORDLAND GP";
            // Each name here carries MIOCENE in its welltopsChrono value. Example of the
            // mirroring: SKADE FM maps to MIOCENE there and appears here under MIOCENE.
            chronoWelltops["MIOCENE"] = "HORDALAND GP, NORDLAND GP, SKADE FM, UTSIRA FM";
            chronoWelltops["OLIGOCENE"] = "HORDALAND GP";
            chronoWelltops["EOCENE"] = "BALDER FM, FRIGG FM, HORDALAND GP";
            // HEIMDAL FM and LISTA FM are tagged both PALEOCENE and LATE PALEOCENE, so they appear
            // under both keys. SOTBAKKEN GP carries only the finer label and appears only here.
            chronoWelltops["LATE PALEOCENE"] = "HEIMDAL FM, LISTA FM, SOTBAKKEN GP";
            // Twelve names, each with PALEOCENE in its welltopsChrono value. BALDER FM and
            // JORSALFARE FM also appear under EOCENE and LATE CRETACEOUS, following their other
            // labels.
            chronoWelltops["PALEOCENE"] = "BALDER FM, EKOFISK FM, HEIMDAL FM, HERMOD FM, JORSALFARE FM, LISTA FM, NO FORMAL NAME, SELE FM, TORSK FM, TY FM, VIDAR FM, VÅLE FM";
            chronoWelltops["LATE TRIASSIC"] = "FRUHOLMEN FM, GASSUM FM, GREY BEDS (INFORMAL), HEGRE GP, LUNDE FM, NO GROUP DEFINED, RED BEDS (INFORMAL), SKAGERRAK FM, SMITH BANK FM, SNADD FM, STATFJORD GP, TEIST FM (INFORMAL), TUBÅEN FM, ÅRE FM";
            chronoWelltops["MIDDLE TRIASSIC"] = "HEGRE GP, KOBBE FM, RED BEDS (INFORMAL), SKAGERRAK FM, SNADD FM, TEIST FM (INFORMAL)";
            chronoWelltops["EARLY TRIASSIC"] = "";
            chronoWelltops["TRIASSIC"] = "HORDALAND GP, GREY BEDS (INFORMAL), HEGRE GP, KLAPPMYSS FM, KOBBE FM, LOMVI FM, LUNDE FM, NO GROUP DEFINED, RED BEDS (INFORMAL), SKAGERRAK FM, SMITH BANK FM, SNADD FM, STATFJORD GP, TEIST FM (INFORMAL), VESTLAND GP";
            chronoWelltops["LATE CRETACEOUS"] = "HARDRÅDE FM, HIDRA FM, HOD FM, JORSALFARE FM, KVEITE FM, KVITNOS FM, KYRRE FM, LANGE FM, LYSING FM, NISE FM, SHETLAND GP, SPRINGAR FM, TOR FM, TRYGGVASON FM";
            chronoWelltops["EARLY CRETACEOUS"] = "CROMER KNOLL GP, HOD FM, KOLMULE FM, LANGE FM, LYR FM, MANDAL FM, RØDBY FM, SOLA FM, ÅSGARD FM, NO FORMAL NAME";
            // Only LANGE FM carries the bare CRETACEOUS label. Broad keys don't gather the names
            // tagged with their EARLY or LATE subdivisions.
            chronoWelltops["CRETACEOUS"] = "LANGE FM";
            chronoWelltops["LATE JURASSIC"] = "DRAUPNE FM, FARSUND FM, HAUGESUND FM, HEATHER FM, HEKKINGEN FM, HUGIN FM, INTRA DRAUPNE FM SS, MELKE FM, SOGNEFJORD FM, SPEKK FM, TYNE GP, ULA FM, VIKING GP";
            chronoWelltops["MIDDLE JURASSIC"] = "BRENT GP, BRYNE FM, DRAKE FM, ETIVE FM, FENSFJORD FM, GARN FM, HEATHER FM, HUGIN FM, ILE FM, KAPP TOSCANA GP, KROSSFJORD FM, MELKE FM, NESS FM, NOT FM, OSEBERG FM, RANNOCH FM, RATTRAY FM, SLEIPNER FM, STØ FM, TARBERT FM, VESTLAND GP";
            chronoWelltops["EARLY JURASSIC"] = "AMUNDSEN FM, BRYNE FM, BURTON FM, BÅT GP, COOK FM, DRAKE FM, DUNLIN GP, EIRIKSSON FM, GASSUM FM, NANSEN FM, NANSEN MBR, NO GROUP DEFINED, NORDMELA FM, RAUDE FM, ROR FM, STATFJORD GP, STØ FM, TILJE FM, TOFTE FM, TUBÅEN FM, ÅRE FM";
            // The same pattern as CRETACEOUS: only ADVENTDALEN GP and HUGIN FM carry the bare
            // JURASSIC label.
            chronoWelltops["JURASSIC"] = "ADVENTDALEN GP, HUGIN FM";
            chronoWelltops["LATE TRIASSIC"] = "";
            chronoWelltops["MIDDLE TRIASSIC"] = "";
            // This second assignment to EARLY TRIASSIC replaces the earlier one in this method, so
            // this list is the value kept.
            chronoWelltops["EARLY TRIASSIC"] = "GREY BEDS (INFORMAL), HAVERT FM, HEGRE GP, KLAPPMYSS FM, LOMVI FM, NO FORMAL NAME, SMITH BANK FM, TEIST FM (INFORMAL), ";
            chronoWelltops["TRIASSIC"] = "";
            // Matches the four names whose values include LATE PERMIAN. ZECHSTEIN GP and RØYE FM
            // also appear under PERMIAN below.
            chronoWelltops["LATE PERMIAN"] = "NO GROUP DEFINED, RØYE FM, ZECHSTEIN GP, ØRRET FM";
            chronoWelltops["EARLY PERMIAN"] = "ROTLIEGEND GP, ØRN FM";
            chronoWelltops["PERMIAN"] = "ISBJØRN FM, ROTLIEGEND GP, RØYE FM, TEMPELFJORDEN GP, UNDEFINED GP, ZECHSTEIN GP";
            // Comes only from the NO GROUP DEFINED value, the one place that uses this label.
            chronoWelltops["PRE-PERMIAN"] = "NO GROUP DEFINED";
            chronoWelltops["LATE CARBONIFEROUS"] = "UGLE FM, ØRN FM";
            chronoWelltops["CARBONIFEROUS"] = "NO FORMAL NAME, NO GROUP DEFINED, UNDEFINED GP";
            chronoWelltops["EARLY CARBONIFEROUS"] = "NO FORMAL NAME";
            chronoWelltops["DEVONIAN"] = "NO GROUP DEFINED";
            // BASEMENT's value splits into two labels, PRE-DEVONIAN and SILURIAN, and each has its
            // own key listing BASEMENT.
            chronoWelltops["PRE-DEVONIAN"] = "BASEMENT";
            chronoWelltops["SILURIAN"] = "BASEMENT";
        }
    }
}
