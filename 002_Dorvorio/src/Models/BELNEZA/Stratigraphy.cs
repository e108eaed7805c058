/*
 * Holds one named interval as plain settable properties: formation, sequence, stage and level
 * names, a level string, and a base and top depth stored as floats.
 */
namespace Dorvorio.Models.BELNEZA
{
    public class Stratigraphy
    {
        public string FormationName { get; set; }
        public string SequenceName { get; set; }
        public string StageName { get; set; }
        public string LevelName { get; set; }
        public string Level { get; set; }
        public float BaseDepth { get; set; }
        public float TopDepth { get; set; }

        /// <summary>
        /// Stores each argument in parameter order with no checks, so the depths keep whatever
        /// order and values the caller passes.
        /// </summary>
        public Stratigraphy(string formationName, string sequenceName, string stageName, string levelName, string level, float baseDepth, float topDepth)
        {
            FormationName = formationName;
            SequenceName = sequenceName;
            StageName = stageName;
            LevelName = levelName;
            Level = level;
            BaseDepth = baseDepth;
            TopDepth = topDepth;
        }
    }
}
