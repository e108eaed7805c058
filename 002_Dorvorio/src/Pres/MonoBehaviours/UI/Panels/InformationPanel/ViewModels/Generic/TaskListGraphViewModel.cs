/*
 * Base for task-list graph view models: the constructor supplies an empty TaskListGraphContent,
 * subclasses fill it in SetContent, which the base does not call, and GetContent returns that same
 * instance.
 */
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    public abstract class TaskListGraphViewModel
    {
        protected TaskListGraphContent Content;

        public bool NoData { get; set; }

        protected TaskListGraphViewModel()
        {
            Content = new TaskListGraphContent();
        }


        protected abstract void SetContent();


        public TaskListGraphContent GetContent()
        {
            return Content;
        }
    }
}
