/*
 * One row of the parts tree, whose Init methods set the text, margin, italics and font size for
 * its level: source rows use size 10 in italics, owner rows use size 10, and descriptions use size
 * 8 with a bullet and a left indent of 5.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataSources
{
	public class DataSourceSetPartUi : MonoBehaviour
	{
		private float _fontSize = 8f;
		[SerializeField]
		private TMP_Text _label;


		public DataSourceSetPartUi InitSourceType(string text)
		{
			_fontSize = 10f;
			return Init(text, 0, true);
		}
		
		public DataSourceSetPartUi InitOwner(string text)
		{
			_fontSize = 10f;
			return Init(text);
		}
		
		public DataSourceSetPartUi InitDescription(string text)
		{
			_fontSize = 8f;
			return Init("• " + text, 5);
		}

		private DataSourceSetPartUi Init(string text, int leftPadding = 0, bool italic = false)
		{
			_label.text = text;
			_label.fontStyle = italic ? FontStyles.Italic : FontStyles.Normal;
			_label.margin = new Vector4(leftPadding, 5, 0, 2);
			SetTheme(Startup.ApplicationSettings.Theme.UiStyle);

			return this;
		}
		
		/// <summary>
		/// Reapplies the size stored by the last Init call, so a theme change keeps each row's
		/// level-specific size.
		/// </summary>
		public void SetTheme(IUiStyle style) => _label.StyleTextCustomSize(_fontSize);
	}
}
