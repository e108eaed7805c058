/*
 * Singleton manager holding visibility-override state: a watchable OverrideActive flag that others
 * can observe, plus the plain flags CustomOverride and SecondaryOverride.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Watchables;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels
{
    public class VisibilityOverride : AbstractManager
    {
        private static VisibilityOverride _instance;
        public BoolWatchable OverrideActive { get; set; }

        public bool CustomOverride { get; set; }
        public bool SecondaryOverride { get; set; }

        public static VisibilityOverride Instance { get { return GetInstance(ref _instance); } }

        protected override void Init()
        {
            // Creates a fresh watchable, so handlers attached to an earlier instance do not carry
            // over.
            OverrideActive = new BoolWatchable(false);
            CustomOverride = false;
            SecondaryOverride = false;
        }

        public void OverrideVisibility()
        {
        }
    }
}
