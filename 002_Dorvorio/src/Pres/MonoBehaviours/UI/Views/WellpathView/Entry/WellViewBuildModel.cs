/*
 * A plain holder passed to BuildPreviewUi: the display name, the well-view settings and the
 * optional audit info.
 */
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Models.ApplicationSettings.WellView;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Entry {
    public class WellViewBuildModel {
        public string BuildName;
        public WellViewPreferences WellBuild;
        public AuditInfo Audit;
    }
}
