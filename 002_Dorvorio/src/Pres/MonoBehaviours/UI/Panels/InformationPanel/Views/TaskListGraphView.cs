/*
 * Base for task list tabs. The constructor instantiates the license tasks tab prefab from the UI
 * manager, ContentList exposes that tab's GameObject to subclasses, and SetTaskListGraphContent
 * passes the tasks of a content object to the tab.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal;
using UnityEngine;
using UnityEngine.Events;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views
{
    public abstract class TaskListGraphView<TViewModel> : View<TViewModel>, ITabView
    {
        /// <summary>
        /// There is one tab instance per view; it is created in the constructor and never replaced.
        /// </summary>
        private readonly LicenseTasksTab _tab;

        public abstract string Name { get; }
        protected GameObject ContentList => _tab.gameObject;

        protected TaskListGraphView(TViewModel viewModel) : base(viewModel)
        {
            _tab = UnityEngine.Object.Instantiate(UiManager.Instance.UiContainer.Panels
                .LicenseInfoPanelTasksTabPrefab);
        }

        /// <summary>
        /// Returns the result of the tab's Init, with the content's tasks passed as an array.
        /// </summary>
        public LicenseTasksTab SetTaskListGraphContent(ITaskListContent content)
        {
            return _tab.Init(content.Tasks.ToArray());
        }

        public abstract RectTransform GetContent();
        public abstract void Dispose();
    }
}
