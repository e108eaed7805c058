/*
 * Launcher screen canvas that hands its behavior to its LoadProjectsComponent: Init has it load
 * the projects, and SetTheme passes the style on to it.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.Theme;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UIElements.Button;

namespace Dorvorio.Pres.MonoBehaviours.UI.Canvases
{	
	public class LauncherCanvas : MonoBehaviour
	{
		[UsedImplicitly]
		[SerializeField] private Image _dorvorioLogo;
		[UsedImplicitly]
		[SerializeField] private TMPro.TextMeshProUGUI _dorvorioVersionText;
		[UsedImplicitly]
		[SerializeField] private LoadProjectsComponent _loadProjectsComponent;
		
		
		[Header("Stylables")]
		[SerializeField] private ScrollRect _projectScrollRect;

		public void Init() {
			_loadProjectsComponent.LoadProjects();
		}

		/// <summary>
		/// Only the project list is themed here; the logo, version text and scroll rect keep their
		/// scene setup.
		/// </summary>
		public void SetTheme(IUiStyle style) {
			_loadProjectsComponent.SetTheme(style);
		}
	}
}
