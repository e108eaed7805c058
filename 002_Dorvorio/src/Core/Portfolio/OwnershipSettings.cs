namespace Dorvorio.Core.Portfolio
{
    /// <summary>
    /// The ownership selection of a portfolio view: the ownership sets in priority order with
    /// their active flags, and the selected companies.
    /// </summary>
    public class OwnershipSettings
    {
        /// <summary>The sets, highest priority first.</summary>
        public OwnershipSetSettings[] PrioritizedSets { get; }

        /// <summary>The names of the selected companies.</summary>
        public string[] SelectedCompanies { get; }

        /// <summary>
        /// The single ownership source of older saves (before sets were prioritized), or null.
        /// </summary>
        public string SelectedSource { get; set; }

        public OwnershipSettings(OwnershipSetSettings[] prioritizedSets, string[] selectedCompanies)
        {
            PrioritizedSets = prioritizedSets;
            SelectedCompanies = selectedCompanies ?? new string[0];
        }
    }
}
