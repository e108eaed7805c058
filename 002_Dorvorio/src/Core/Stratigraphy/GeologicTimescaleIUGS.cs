/*
 * Builds a fixed geologic time tree when constructed. Two eons go into a list, and periods hang
 * under the Phanerozoic, each period holding epochs that hold stages. The Permian and Triassic
 * builders attach their periods to phanerozoic, so they must run after the eons are created. The
 * getters flatten the tree by casting each unit to IEnumerable<IGeoUnit> and walking one level
 * down per step. Enumerating the class yields only the eons.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorvorio.Core.Stratigraphy
{
	//adapted from IUGS timescale
	/// <summary>
	/// Class for Geologic timescale constants
	/// Gradi-stage info from GSA Integrad Table and IUGS
	/// 
	/// ADOPTED for Dorvorio: hardcoded IUGS Timescale 2017
	/// </summary>
	public class GeologicTimescaleIUGS : IGeologicTimescale, IEnumerable<IGeoUnit>
	{
        /// <summary>
        /// Only the top level is stored here; every deeper unit is reached through its parent
        /// GeoUnit's subunits.
        /// </summary>
        private List<IGeoUnit> geoTimescale;

        //Eons
        private IGeoUnit phanerozoic, precambrian;

		private GeologicTimescaleIUGS()
		{
            geoTimescale = new List<IGeoUnit>();
            phanerozoic = new GeoUnit("Phanerozoic", 541.0, 0.0);
            precambrian = new GeoUnit("Precambrian", 4600.0, 541.0);

            // Added oldest first, and this list is never sorted, so GetAllEons and enumeration
            // give Precambrian before Phanerozoic.
            geoTimescale.Add(precambrian);
            geoTimescale.Add(phanerozoic);

            // The Permian and Triassic builders call phanerozoic.AddGeoSubunit, so these calls
            // must follow the eon setup above, or that call throws NullReferenceException.
            constructPermianPeriod();
            constructTriassicPeriod();
            constructJurassicPeriod();
            constructCretaceousPeriod();
            constructPaleogenePeriod();
            constructNeogenePeriod();
            constructQuaternaryPeriod();
		}

        public List<IGeoUnit> GetAllEons()
        {
            // Returns the field itself, so a caller's changes show up in later calls and in
            // enumeration.
            return geoTimescale;
        }

        public List<IGeoUnit> GetAllEras()
        {
            List<IGeoUnit> result = new List<IGeoUnit>();
            foreach(IGeoUnit gu in geoTimescale) {
                // The cast works because the units are GeoUnit instances; a unit without
                // IEnumerable<IGeoUnit> would throw InvalidCastException. With the current data
                // this yields Permian then Triassic from the Phanerozoic and nothing from the
                // Precambrian.
                foreach (IGeoUnit gu2 in (IEnumerable<IGeoUnit>)gu)
                {
                    result.Add(gu2);
                }
            }
            return result;
        }

        public List<IGeoUnit> GetAllEpochs()
        {
            // Two levels below the eons. With the current data: Cisuralian, Guadalupian,
            // Lopingian, then Lower, Middle and Upper Triassic. Stages sit one level deeper and
            // have no getter.
            List<IGeoUnit> result = GetAllEras();

            List<IGeoUnit> result2 = new List<IGeoUnit>();
            foreach (IGeoUnit gu in result)
            {
                foreach (IGeoUnit gu2 in (IEnumerable<IGeoUnit>)gu)
                {
                    result2.Add(gu2);
                }
            }
            return result2;
        }

        public List<IGeoUnit> GetAllPeriods()
        {
            // The tree has no era level, so the units one level below the eons are the periods.
            // Both calls build a new list with the same content.
            return GetAllEras();
        }

        private void constructPermianPeriod()
        {
            //Pernian Period
            GeoUnit permian = new GeoUnit("Permian", 298.9, 252.17);
            
            //Permian Epochs
            GeoUnit cisuralian = new GeoUnit("Cisuralian", 298.9, 272.3);
            GeoUnit guadalupian = new GeoUnit("Guadalupian", 272.3, 259.8);
            GeoUnit lopingian = new GeoUnit("Lopingian", 259.8, 252.17);

            //Permian Stages
            
            //Cisuralian 
            GeoUnit asselian = new GeoUnit("Asselian", 298.9, 295.0);
            GeoUnit sakmarian = new GeoUnit("Sakmarian", 295.0, 290.1);
            GeoUnit artinskian = new GeoUnit("Artinskian", 290.1, 283.5);
            GeoUnit kungurian = new GeoUnit("Kungurian", 283.5, 272.3);

            //Guadalupian
            GeoUnit roadian = new GeoUnit("Roadian", 272.3, 268.8);
            GeoUnit wordian = new GeoUnit("Wordian", 268.8, 265.1);
            GeoUnit capitanian = new GeoUnit("Capitanian", 265.1, 259.8);

            //Lopingian
            GeoUnit wuchiapingian = new GeoUnit("Wuchiapingian", 259.8, 254.14);
            GeoUnit changhsingian = new GeoUnit("Changhsingian", 254.14, 252.17);

            // The bool that AddGeoSubunit returns is not checked in these builders, so a unit
            // whose span falls outside its parent is left out without any error.
            cisuralian.AddGeoSubunit(asselian);
            cisuralian.AddGeoSubunit(sakmarian);
            cisuralian.AddGeoSubunit(artinskian);
            cisuralian.AddGeoSubunit(kungurian);

            permian.AddGeoSubunit(cisuralian);

            guadalupian.AddGeoSubunit(roadian);
            guadalupian.AddGeoSubunit(wordian);
            guadalupian.AddGeoSubunit(capitanian);

            permian.AddGeoSubunit(guadalupian);

            lopingian.AddGeoSubunit(wuchiapingian);
            lopingian.AddGeoSubunit(changhsingian);

            // Lopingian ends at 252.17, the same bound as the Permian, and the <= test accepts
            // this. Epochs are filled before they are attached, but the order doesn't matter
            // because the period keeps the reference.
            permian.AddGeoSubunit(lopingian);

            phanerozoic.AddGeoSubunit(permian);
        }

		private void constructTriassicPeriod()
		{
			//Triassic Period
			GeoUnit triassic = new GeoUnit("Triassic", 252.17, 201.30);
			
			//Triassic Epochs
			GeoUnit earlyTriassic = new GeoUnit("Lower Triassic", 252.17, 247.20);
			GeoUnit middleTriassic = new GeoUnit("Middle Triassic", 247.20, 237.0);
			GeoUnit upperTriassic = new GeoUnit("Upper Triassic", 237.0, 201.30);
			
			//Lower Triassic
			GeoUnit induan = new GeoUnit("Induan", 252.17, 251.20);
			GeoUnit olenekian = new GeoUnit("Olenekian", 251.20, 247.20);
			
			earlyTriassic.AddGeoSubunit(induan);
			earlyTriassic.AddGeoSubunit(olenekian);
			
			triassic.AddGeoSubunit(earlyTriassic);
			
			//Middle Triassic
			GeoUnit anisian = new GeoUnit("Anisian", 247.20, 242.0);
			GeoUnit ladinian = new GeoUnit("Ladinian", 242.0, 237.0);
			
			middleTriassic.AddGeoSubunit(anisian);
			middleTriassic.AddGeoSubunit(ladinian);
			
			triassic.AddGeoSubunit(middleTriassic);
			
			//Upper Triassic
			GeoUnit carnian = new GeoUnit("Carnian", 237.0, 227.0);
			GeoUnit norian = new GeoUnit("Norian", 227.0, 208.5);
			GeoUnit rhaetian = new GeoUnit("Rhaetian", 208.5, 201.30);
			
			upperTriassic.AddGeoSubunit(carnian);
			upperTriassic.AddGeoSubunit(norian);
			upperTriassic.AddGeoSubunit(rhaetian);
			
			triassic.AddGeoSubunit(upperTriassic);

            // The Triassic span 252.17–201.30 lies inside the Phanerozoic span 541.0–0.0, so it is
            // accepted.
            phanerozoic.AddGeoSubunit(triassic);
		}

		private void constructJurassicPeriod()
		{
		}

		private void constructCretaceousPeriod()
		{
		}

        private void constructPaleogenePeriod()
        {
        }

        private void constructNeogenePeriod()
        {
        }

        private void constructQuaternaryPeriod()
        {
        }

        /// <summary>
        /// The non-generic form forwards to the generic enumerator below.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<IGeoUnit> GetEnumerator()
        {
            // Delegates to the list's own enumerator, which throws InvalidOperationException if
            // the eon list changes during iteration.
            return geoTimescale.GetEnumerator();
        }

    }
}
