/*
 * Tracks a selected year within a fixed year range, starting at the current system year, and
 * raises CurrentYearChanged whenever the selection actually changes.
 */
using System;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets
{
	public class Timeline
	{
		public const int DefaultYear = 2018;
		public IIntRange YearRange { get; }
		public int CurrentYear { get; private set; }

		public event Action CurrentYearChanged;

		public Timeline()
		{
			YearRange = new IntRange(1966, 2025);
			CurrentYear = DateTime.Now.Year;
		}

		public void SelectYear(int year)
		{
			// Selecting the already current year raises no event.
			if (CurrentYear != year)
			{
				CurrentYear = year;
				CurrentYearChanged?.Invoke();
			}
		}
	}
}
