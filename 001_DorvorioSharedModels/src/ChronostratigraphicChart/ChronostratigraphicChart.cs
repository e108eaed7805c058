/*
 * Collection of Chronostratigraphy rows. The list starts empty, and Add appends rows in call
 * order.
 */
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.ChronostratigraphicChart
{
    public class ChronostratigraphicChart
    {
        public List<Chronostratigraphy> Chronostratigraphies;

        public ChronostratigraphicChart()
        {
            Chronostratigraphies = new List<Chronostratigraphy>();
        }

        /// <summary>
        /// Appends without checking for duplicates or order.
        /// </summary>
        public void Add(Chronostratigraphy item)
        {
            Chronostratigraphies.Add(item);
        }
    }
}
