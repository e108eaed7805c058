/*
 * Holds the figures for one prospect row in an application-area table. The public constructor
 * reshapes the prospect's models into fixed three-slot arrays, one slot per hydrocarbon case, and
 * fills only what the inputs supply, so every array exists even when a source is null. ErrorRow
 * builds a flagged row through the private constructor, which allocates none of the arrays.
 * Equality and hashing use only Name and Type, so rows for the same prospect compare equal
 * whatever their numbers.
 */
using System;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.NOD.Prospect;
using TMPro;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas
{
    public class ProspectRowData : IEquatable<ProspectRowData>
    {
        private ProspectRowData() { }

        public ProspectRowData(string name, string type, string contentId, string[] hcCases, bool isIncluded,
            int numCases, Resources[] resources, Probability probability, ReservoirInfo reservoir, ProspectParameters[] parameters
            , string[] nearestRelInf, double[] nearestRelInfKm)
        {
            Name = name;
            Type = type;
            ContentId = contentId;
            IsIncluded = isIncluded;
            // NumCases is clamped to 1–3 to match the three slots, so 0 becomes 1 and 5 becomes 3.
            // The loops below that use NumCases touch only those first slots.
            if (numCases <= 0) { numCases = 1; }
            if (numCases > 3) { numCases = 3; }
            NumCases = numCases;
            HcCases = new string[3];
            UnriskedOil = new double[][] { new double[3], new double[3], new double[3] };
            UnriskedGas = new double[][] { new double[3], new double[3], new double[3] };
            DiscProbability = new double[3];
            // Each case starts at 100 percent of resources in the applied-for acreage until
            // ApplyResourcesInAcreage overrides it.
            ResInAcreageAppliedFor = new double[] { 100, 100, 100 };
            ReservoirStratLevel = new string[3];
            ReservoirDepth = new double[3];
            NearestName = new string[3];
            NearestKm = new double[3];

            // hcCases must be non-null, unlike the other array inputs. Entries beyond three are
            // ignored, and a null entry leaves its slot null.
            for (int i = 0; i < Math.Min(hcCases.Length, HcCases.Length); i++)
            {
                if (hcCases[i] != null)
                {
                    HcCases[i] = hcCases[i];
                }
            }
            if (resources != null)
            {
                // UnriskedOil and UnriskedGas are indexed [estimate][case]: row 0 holds low P90,
                // row 1 base mean and row 2 high P10, each the sum of main and associated phase.
                // For example, an oil main BaseMean of 4 plus an associated BaseMean of 1 gives
                // UnriskedOil[1][i] = 5. All three slots are filled regardless of NumCases.
                for (int i = 0; i < Math.Min(resources.Length, UnriskedOil[0].Length); i++)
                {
                    if (resources[i] != null)
                    {
                        UnriskedOil[0][i] = resources[i].OilMainPhase.LowP90 + resources[i].OilAssociatedPhase.LowP90;
                        UnriskedOil[1][i] = resources[i].OilMainPhase.BaseMean + resources[i].OilAssociatedPhase.BaseMean;
                        UnriskedOil[2][i] = resources[i].OilMainPhase.HighP10 + resources[i].OilAssociatedPhase.HighP10;

                        UnriskedGas[0][i] = resources[i].GasMainPhase.LowP90 + resources[i].GasAssociatedPhase.LowP90;
                        UnriskedGas[1][i] = resources[i].GasMainPhase.BaseMean + resources[i].GasAssociatedPhase.BaseMean;
                        UnriskedGas[2][i] = resources[i].GasMainPhase.HighP10 + resources[i].GasAssociatedPhase.HighP10;
                    }
                }
            }
            if (probability != null)
            {
                for (int i = 0; i < NumCases; i++)
                {
                    // The case label picks the case probability; an unrecognised or null label
                    // keeps 1, so the total probability passes through unchanged.
                    double discoveryProb = 1;
                    if (HcCases[i] == "Oil")
                    {
                        discoveryProb = probability.OilCase;
                    }
                    else if (HcCases[i] == "Gas")
                    {
                        discoveryProb = probability.GasCase;
                    }
                    else if (HcCases[i] == "OilAndGas" || HcCases[i] == "Oil&Gas")
                    {
                        discoveryProb = probability.OilAndGasCase;
                    }

                    // A zero case probability is treated as no case factor, and the slot gets
                    // TotalCase alone. With TotalCase 0.4 and OilCase 0.5 an Oil case gets 0.2;
                    // with OilCase 0 it gets 0.4.
                    if (discoveryProb != 0)
                    {
                        DiscProbability[i] = probability.TotalCase * discoveryProb;
                    }
                    else
                    {
                        DiscProbability[i] = probability.TotalCase;
                    }

                }
            }

            if (reservoir != null)
            {
                for (int i = 0; i < NumCases; i++)
                {
                    ReservoirStratLevel[i] = reservoir.ReservoirChronoFrom + " " + reservoir.ReservoirLithoFrom;
                }
            }
            if (parameters != null)
            {
                for (int i = 0; i < Math.Min(parameters.Length, ReservoirDepth.Length); i++)
                {
                    if (parameters[i] != null)
                    {
                        // Only the base value of depth to top of prospect is kept, one per
                        // parameters entry, up to three.
                        ReservoirDepth[i] = parameters[i].DepthToTopOfProspect.Base;
                    }
                }
            }
            if (nearestRelInf != null)
            {
                for (int i = 0; i < Math.Min(nearestRelInf.Length, NearestName.Length); i++)
                {
                    // Names and distances are paired by index, so nearestRelInfKm is read at every
                    // index the names array reaches.
                    NearestName[i] = nearestRelInf[i];
                    NearestKm[i] = nearestRelInfKm[i];
                }
            }
        }

        public bool HasError;

        public bool IsIncluded;
        public string Name;
        public string Type;
        public string ContentId;

        public int NumCases;
        public string[] HcCases;

        public double[][] UnriskedOil;
        public double[][] UnriskedGas;

        public double[] DiscProbability;

        public double[] ResInAcreageAppliedFor;

        public string[] ReservoirStratLevel;
        public double[] ReservoirDepth;

        public string[] NearestName;
        public double[] NearestKm;

        /// <summary>
        /// Each access returns a new instance whose arrays are null, so its figures must not be
        /// read when HasError is set.
        /// </summary>
        public static ProspectRowData ErrorRow => new ProspectRowData() { HasError = true };

        /// <summary>
        /// caseIndex must be 0–2. The float percentage replaces the default 100 for that case.
        /// </summary>
        internal void ApplyResourcesInAcreage(int caseIndex, float percentage)
        {
            ResInAcreageAppliedFor[caseIndex] = percentage;
        }

        public bool Equals(ProspectRowData other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // GetHashCode combines the same two fields, so equal rows hash alike.
            return Name == other.Name && Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ProspectRowData)obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Name, Type);
        }
    }
}
