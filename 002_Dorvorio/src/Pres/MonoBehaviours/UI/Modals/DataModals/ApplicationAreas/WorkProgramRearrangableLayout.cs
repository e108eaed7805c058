/*
 * Lays out work-program rows for a rearrangeable list of WorkProgramData, each wrapping a mutable
 * WorkProgramInfo. BaseInit must run before rows are built, because InitUi uses the stored list,
 * editing flag and loading flag to set up each row. InitUi routes a phase change to the list's
 * MoveItem and forwards edits and removals. HasUnsavedChanged is true when any laid-out row has
 * unsaved changes.
 */
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas
{
    public class WorkProgramData
    {
        public Shared.Models.NOD.Applications.WorkProgramInfo Data { get; set; }

        public WorkProgramData(Shared.Models.NOD.Applications.WorkProgramInfo data)
        {
            Data = data;
        }
    }

    public class WorkProgramRearrangableLayout : AbstractRearrangableLayout<WorkProgramData, WorkProgramLinePrefab>
    {
        public readonly BoolWatchable HasUnsavedChanged = new();
        private RearrangableList<WorkProgramData> _list;
        private bool _allowEditing;
        private BoolWatchable _isLoadingData;

        public System.Action OnDataChanged;
        public System.Action<WorkProgramData> OnRemove;

        private void RefreshHasUnsavedChanged()
        {
            HasUnsavedChanged.Value = LayoutUiItems.HasAny(i => i.HasUnsavedChanged);
        }

        public void BaseInit(RearrangableList<WorkProgramData> list, bool allowEditing, BoolWatchable isLoadingData)
        {
            _list = list;
            _allowEditing = allowEditing;
            _isLoadingData = isLoadingData;
        }

        protected override WorkProgramLinePrefab InitUi(WorkProgramLinePrefab ui, WorkProgramData item)
        {
            ui.BaseInit(_isLoadingData, (data, i) => _list.MoveItem(data, i))
                .Init(item, _allowEditing);

            // Plain assignment replaces any handlers a reused row held, so each row reports only
            // for its current item.
            ui.OnChanged = () => OnDataChanged?.Invoke();
            ui.OnRemove = () => OnRemove?.Invoke(item);
            ui.HasUnsavedChanged.OnValueChanged = RefreshHasUnsavedChanged;
            return ui;
        }

        public void SetTheme(IUiStyle style)
        {
            foreach (var ui in LayoutUiItems)
            {
                ui.SetTheme(style);
            }
        }
    }
}
