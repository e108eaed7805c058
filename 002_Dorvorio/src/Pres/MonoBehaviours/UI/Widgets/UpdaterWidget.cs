/*
 * Widget wrapping an update panel: init initialises the panel, then applies the current theme,
 * which changes nothing here. It closes toward the "Widgets" menu button.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;
using Dorvorio.Updater.Scripts.UI;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets
{
	public class UpdaterWidget : UiWidget
	{
		/// <summary>
		/// Assigned in the Inspector; InitWidget calls Init on it without a null check.
		/// </summary>
		public UpdaterPanelUiNew UpdatePanel;
		
		protected override RectTransform ClosingTarget
		{
			get { return MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Widgets"); }
		}

		protected override UiWidget InitWidget()
		{
			UpdatePanel.Init();
			
			IUiStyle style = ApplicationSettings.Theme.UiStyle;
			
			SetTheme2(style);
			return this;
		}

		protected override void SetTheme2(IUiStyle style)
		{
		}
	}
}
