/*
 * Widget whose logo button opens the attributions modal in the main canvas's modal container. It
 * closes toward the "Widgets" menu button and has no theme-dependent styling.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Attributions;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.ToolsWidget
{
	public class MapboxAttributionsWidget : UiWidget
	{
		[SerializeField] private Button _logoBtn;
		
		protected override RectTransform ClosingTarget
		{
			get { return MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Widgets"); }
		}

		protected override UiWidget InitWidget()
		{
			_logoBtn.onClick.AddListener(() =>
			{
				UiManager.Instance.Canvases.MainCanvas.ModalsContainer.Open<AttributionsModal>();
			});
			
			return this;
		}

		/// <summary>
		/// Nothing here depends on the theme.
		/// </summary>
		protected override void SetTheme2(IUiStyle style)
		{
		}
	}
}
