/*
 * Keeps a scroll rect and a text in step with the application theme: Init stores both, styles them
 * with the current theme and subscribes to theme changes, and OnDestroy removes that subscription.
 */
using System;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel
{
	public class HistoryTabStyler : MonoBehaviour
	{
		private ScrollRect _scrollRect;
		private TextMeshProUGUI _text;

		private Action _onDestroying;
		
		public void Init(ScrollRect scrollRect, TextMeshProUGUI text)
		{
			_scrollRect = scrollRect;
			_text = text;
			
			Action<ITheme> setThemeAction = theme => SetTheme(theme.UiStyle);
			ApplicationSettings.OnSetTheme += setThemeAction;
			_onDestroying += () => ApplicationSettings.OnSetTheme -= setThemeAction;
			
			SetTheme(ApplicationSettings.Theme.UiStyle);
		}
		
		private void SetTheme(IUiStyle style)
		{
			_scrollRect.StyleScrollRect(style);
			// Restyles the text at its current font size cast to int, so 14.6 becomes 14.
			_text.StyleTextCustomSize((int)_text.fontSize);
		}
		
		private void OnDestroy()
		{
			_onDestroying?.Invoke();
		}
	}
}
