/*
 * Task list tab that, when content is requested, reads TaskListGraphContent from its view model,
 * passes it to the inherited LicenseTasksTab and returns that tab's RectTransform. It takes its
 * Name from the view model.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic
{
    public class GenericTaskListTabView : TaskListGraphView<GenericTaskListViewModel>
    {
        public override string Name { get; }

        public GenericTaskListTabView(GenericTaskListViewModel viewModel) : base(viewModel)
        {
            Name = viewModel.Name;
        }

        public override RectTransform GetContent()
        {
            SetContent(ViewModel.GetContent());

            return ContentList.RectTr();
        }

        /// <summary>
        /// Public, so the tab can be refilled after GetContent; each call re-initialises the tab
        /// with the tasks of the given content.
        /// </summary>
        public void SetContent(TaskListGraphContent content)
        {
            SetTaskListGraphContent(content);
        }

        public override void Dispose()
        {
        }
    }
}
