/*
 * Fills one row of the project list with five text labels and themes it: every label gets the
 * regular style at size 12, and the row's Button gets the standard selectable colors.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Canvases
{
	public class ProjectListItem : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _lastEdit;
		[SerializeField] private TextMeshProUGUI _type;
		[SerializeField] private TextMeshProUGUI _author;
		[SerializeField] private TextMeshProUGUI _collabs;

		/// <summary>
		/// Looked up with GetComponent on each access, not cached.
		/// </summary>
		private Button Button => GetComponent<Button>();

		public void Init(string projectName, string lastEdit, string type, string author, string collabs)
		{
			_name.text = projectName;
			_lastEdit.text = lastEdit;
			_type.text = type;
			_author.text = author;
			_collabs.text = collabs;
		}

		public void SetTheme(IUiStyle style)
		{
			foreach (var text in new[] { _name, _lastEdit, _type, _author, _collabs })
			{
				text.StyleTextCustomSize(12);
			}

			Button.SetSelectableColors(SelectableStyle.Standard);
		}
	}
}
