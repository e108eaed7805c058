namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy
{
    /// <summary>
    /// One entry of the QEMSCAN mineral reference data: the mineral's column name in the QEMSCAN
    /// files (e.g. "KFeldspar_main"), the group it is reported under (e.g. "Feldspars"), its
    /// chemical formula, the description of its group and its paragenesis.
    /// </summary>
    public class MineralQemscanInfo
    {
        public string MineralName { get; set; }
        public string ReGroup { get; set; }
        public string Formula { get; set; }
        public string GroupDescription { get; set; }
        public string Paragenesis { get; set; }
    }
}
