/*
 * Carries series names and task rows for a task-list graph through ITaskListContent.
 */
using System.Collections.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    public class TaskListGraphContent : ITaskListContent
    {
        public List<string> SeriesNames { get; }
        public List<TaskModel> Tasks { get; }

        /// <summary>
        /// Both lists are stored by reference and are not copied.
        /// </summary>
        public TaskListGraphContent(List<string> seriesNames, List<TaskModel> tasks)
        {
            SeriesNames = seriesNames;
            Tasks = tasks;
        }

        /// <summary>
        /// Starting with empty lists lets readers iterate without checking for null.
        /// </summary>
        public TaskListGraphContent()
        {
            SeriesNames = new List<string>();
            Tasks = new List<TaskModel>();
        }
    }
}
