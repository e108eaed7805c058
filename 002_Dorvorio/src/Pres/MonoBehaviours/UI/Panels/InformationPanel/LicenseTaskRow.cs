/*
 * Shows one license task as category, type and expiry text plus a status icon; Init fills the text
 * once and returns the row for chaining, and SetTheme restyles it on each theme change.
 */
using System;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel
{
	public class LicenseTaskRow : MonoBehaviour
	{
		[SerializeField] private Image _statusIcon;
		[SerializeField] private TMP_Text _categoryText;
		[SerializeField] private TMP_Text _typeText;
		[SerializeField] private TMP_Text _expiryDateText;

		private Func<Color> _getColor;
		
		public LicenseTaskRow Init(TaskModel task, Func<Color> getColor)
		{
			_categoryText.text = task.Category.Capitalize();
			_typeText.text = task.Type;
			_expiryDateText.text = task.ExpiryDate;
			_getColor = getColor;
			
			return this;
		}
		
		public void SetTheme(IUiStyle style)
		{
			// The colour is fetched from the provider on every call, so it follows whatever map
			// the owner rebuilt beforehand.
			_statusIcon.color = _getColor();
			
			_categoryText.StyleText();
			_typeText.StyleText();
			_expiryDateText.StyleText();
		}
	}
}
