/*
 * Immutable holder for a piece of descriptive text together with its source and the time it was
 * last updated.
 */
using System;

namespace Dorvorio.Pres.MapObjects.Utils
{
	public class Description
	{
		public string DescriptionText { get; }

		public string Source { get; }

		public DateTime DateUpdated { get; }

		public Description(string descriptionText, string source, DateTime dateUpdated)
		{
			DescriptionText = descriptionText;
			Source = source;
			DateUpdated = dateUpdated;
		}
	}
}
