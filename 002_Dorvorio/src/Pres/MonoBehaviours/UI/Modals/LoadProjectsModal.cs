/*
 * Modal titled "Load Project" whose content is a LoadProjectsComponent; it needs no setup and
 * passes theme changes to that component.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class LoadProjectsModal : ModalBase
    {
        public LoadProjectsComponent LoadProjectsComponent;
        public override string ModalHeader => "Load Project";
        public override Vector2 ModalSize => new Vector2(400, 300);
        public override void Init()
        {
            
        }
        public override void SetTheme(IUiStyle style)
        {
            LoadProjectsComponent.SetTheme(style);
        }
    }
}
