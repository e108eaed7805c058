/*
 * A mutable stack of RGB colors for one attribute value, with the index of the color in use and an
 * id fixed at construction.
 */
using System.Collections.Generic;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Colors;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorScheme
{
	public class OverrideColor
	{
		public List<RGB> OverrideColors;
		/// <summary>
		/// Nothing here keeps SelectedIndex within OverrideColors; ColorMap sets it on each change.
		/// </summary>
		public int SelectedIndex;
		public System.Guid ContentId { get; }

		public OverrideColor(List<RGB> overrideColors, int selectedIndex, System.Guid guid)
		{
			this.OverrideColors = overrideColors;
			SelectedIndex = selectedIndex;
			ContentId = guid;
		}
	}
}
