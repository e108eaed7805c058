/*
 * Declares chart content as lists of series names, labels, value rows and colours, and task-list
 * content as series names with task models.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    public interface IGraphContent
    {
        List<string> SeriesNames { get; }
        List<string> Labels { get; }
        List<List<float>> Values { get; }
        List<Color> Colors { get; }
    }
    
    public interface ITaskListContent
    {
        List<string> SeriesNames { get; }
        List<TaskModel> Tasks { get; }

    }
}
