/*
 * Holds one lithostratigraphic unit with no validation: its name, level, parent unit name, fact
 * page link, and the NpdIdUnit and NpdIdParent numbers, all settable after construction.
 */
namespace Dorvorio.Shared.Models.NOD.Lithostratigraphy;

public class Lithostratigraphy
{
    public string UnitName { get; set; }
    public string Level { get; set; }
    public string Parent { get; set; }
    public string FactPageUrl { get; set; }
    public int NpdIdUnit { get; set; }
    public int NpdIdParent { get; set; }
    
    public Lithostratigraphy(string unitName, string level, string parent, string factPageUrl, int npdIdUnit, int npdIdParent)
    {
        UnitName = unitName;
        Level = level;
        Parent = parent;
        FactPageUrl = factPageUrl;
        NpdIdUnit = npdIdUnit;
        NpdIdParent = npdIdParent;
    }
}
