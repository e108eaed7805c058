/*
 * Holds the trajectory points of one wellbore. A new instance shows a placeholder straight
 * vertical path from the origin down to the wellbore's total depth. LoadData asks the wellpath
 * manager for the real path and listens on its shared OnWellpathLoaded callback. TrySetData then
 * replaces the points and runs the queued callbacks once. InterpolateDouble is a standalone helper
 * for piecewise-linear lookups between paired arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.IO.utils;
using Dorvorio.Models.Wellpath;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
	public class Wellpath
	{
		private readonly List<Vector3> _points = new List<Vector3>();

		private IWellpathRaw _wellpath;

		private readonly IWellpathManager _wpMan;

		public IEnumerable<Vector3> Points => _points;

		public Wellbore Wellbore { get; }

		public int UtmZone => _wellpath.UtmZone;

		public string GeodeticDatum => _wellpath.GeodeticDatum;

		/// <summary>
		/// False for the placeholder when the wellbore's TD is 0. DepthTop and DepthBottom read the
		/// first and last point, so they throw if loading left the list empty.
		/// </summary>
		public bool HasData => Math.Abs(DepthTop - DepthBottom) > 0f;

		public float DepthTop => _points.First().z;

		public float DepthBottom => _points.Last().z;

		public double TD => _wellpath.TD;

		public bool HasTrajectoryData => _wellpath.HasTrajectoryData;

		private event Action<Wellpath> OnDataUpdated;

		public Wellpath(Wellbore wellbore)
		{
			Wellbore = wellbore;
			_wpMan = DataManagerFactory.GetWellpathManager();
			InitializeWithStandardValues();
		}

		public void LoadData(Action<Wellpath> onDataLoaded)
		{
			// With real trajectory data present the callback runs at once; otherwise it is queued
			// until TrySetData runs.
			if (HasTrajectoryData)
			{
				onDataLoaded(this);
			}
			else
			{
				OnDataUpdated += onDataLoaded;
				UpdateData();
			}
		}

		private void UpdateData()
		{
			_wpMan.OnWellpathLoaded = (Action<IWellpathRaw>)Delegate.Combine(_wpMan.OnWellpathLoaded, new Action<IWellpathRaw>(TrySetData));
			_wpMan.GetWellpathFromCloud(Wellbore.ContentId);
		}

		private void TrySetData(IWellpathRaw rawData)
		{
			// The manager callback is shared, so data for other wellbores is skipped by name. Once
			// trajectory data is set, later deliveries are ignored.
			if (HasTrajectoryData || !rawData.Wellbore.Equals(Wellbore.Name))
			{
				return;
			}
			_points.Clear();
			_wellpath = rawData.WithDecimation(10.0);
			for (int i = 0; i < _wellpath.X.Length; i++)
			{
				Vector3 point = new Vector3((float)_wellpath.X[i], (float)_wellpath.Y[i], (float)_wellpath.Z[i]);
				// Zero vectors are dropped, so an all-zero path leaves no points.
				if (point != Vector3.zero)
				{
					_points.Add(point);
				}
			}
			// Removing a new delegate for the same method works because delegates compare equal by
			// target and method.
			_wpMan.OnWellpathLoaded = (Action<IWellpathRaw>)Delegate.Remove(_wpMan.OnWellpathLoaded, new Action<IWellpathRaw>(TrySetData));
			Action<Wellpath> onDataUpdated = this.OnDataUpdated;
			if (onDataUpdated != null)
			{
				onDataUpdated(this);
			}
			// Clearing the event makes each queued callback run only once.
			this.OnDataUpdated = null;
		}

		private void InitializeWithStandardValues()
		{
			_wellpath = WellpathRaw.NoneExisting;
			Vector3 origin = Vector3.zero;
			Vector3 bottom = new Vector3(0f, 0f, (float)(-Wellbore.TD));
			_points.Add(origin);
			_points.Add(bottom);
		}

		public static double InterpolateDouble(double[] fromSource, double[] toSource, double fromValue)
		{
			if (fromSource.Length != toSource.Length)
			{
				Debug.LogError("InterpolateTranslate requires arrays of equal length");
				return 0.0;
			}
			int length = fromSource.Length;
			// Finds the lower end of the segment containing fromValue, assuming fromSource
			// ascends. For {0,10,20}, 15 gives 1 (segment 10 to 20), 10 also gives 1, and -5 gives
			// 0.
			int GetLowerIndex()
			{
				if (length == 1)
				{
					return 0;
				}
				for (int j = 0; j < fromSource.Length; j++)
				{
					if (fromSource[j] > fromValue)
					{
						if (j == 0)
						{
							return 0;
						}
						return j - 1;
					}
				}
				// Past the end this returns length-2, so the caller clamps to the last segment.
				return length - 2;
			}
			if (length == 1)
			{
				return toSource.GetFirst();
			}
			int lowerIndex = GetLowerIndex();
			// fromValue is remapped from its fromSource segment into FloatRange.One, then from
			// FloatRange.One into the paired toSource segment.
			float value = FloatRange.RemapValue(new FloatRange((float)fromSource[lowerIndex], (float)fromSource[lowerIndex + 1]), FloatRange.One, (float)fromValue);
			return FloatRange.RemapValue(FloatRange.One, new FloatRange((float)toSource[lowerIndex], (float)toSource[lowerIndex + 1]), value);
		}
	}
}
