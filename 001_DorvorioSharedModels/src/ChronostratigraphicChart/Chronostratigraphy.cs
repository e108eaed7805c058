/*
 * One row of a chronostratigraphic chart: a name for each rank from eon down to stage, a GSSP
 * flag, a starting age with a margin as doubles, and a content id. Every member except ContentId
 * can be changed after construction.
 */
using System;

namespace Dorvorio.Shared.Models.ChronostratigraphicChart
{
    public class Chronostratigraphy
    {
        public string Eonothem_Eon { get; set; }
        public string Eon_Group { get; set; }
        public string Erathem_Era { get; set; }
        public string System_Period { get; set; }
        public string Series_Epoch { get; set; }
        public string Stage_Age { get; set; }
        public bool GSSP { get; set; }
        public double Num_Age_From { get; set; }
        public double Margin { get; set; }
        /// <summary>
        /// Get-only, so it is fixed once the constructor sets it.
        /// </summary>
        public Guid ContentId { get; }

        public Chronostratigraphy(string eonothem_eon, string eon_group,
            string erathem_era, string system_period,
            string series_epoch, string stage_age, bool gssp,
            double num_age_from, double margin, Guid contentId)
        {
            Eonothem_Eon = eonothem_eon;
            Eon_Group = eon_group;
            Erathem_Era = erathem_era;
            System_Period = system_period;
            Series_Epoch = series_epoch;
            Stage_Age = stage_age;
            GSSP = gssp;
            Num_Age_From = num_age_from;
            Margin = margin;
            ContentId = contentId;
        }
    }
}
