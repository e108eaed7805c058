using System.Collections.Generic;
using System.Linq;
using Dorvorio.Shared.Models.Internal.InfoPanels;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    /// <summary>
    /// An info panel tab listing tasks (category, type, status, expiry), built from a stored tab
    /// definition.
    /// </summary>
    public class GenericTaskListViewModel : TaskListGraphViewModel
    {
        private readonly List<string> _legends;
        private readonly List<TaskModelDto> _tasks;

        /// <summary>The tab header.</summary>
        public string Name { get; }

        /// <summary>From a serialized tab.</summary>
        public GenericTaskListViewModel(SerializableTaskListViewModel dto)
            : this(dto.Name, dto.Legends, dto.Tasks)
        {
        }

        public GenericTaskListViewModel(string name, List<string> legends, List<TaskModelDto> tasks)
        {
            Name = name;
            _legends = legends ?? new List<string>();
            _tasks = tasks ?? new List<TaskModelDto>();
            SetContent();
        }

        protected override void SetContent()
        {
            Content = new TaskListGraphContent(_legends.ToList(), _tasks.Where(t => t != null).Select(t => new TaskModel(t)).ToList());
            NoData = Content.Tasks.Count == 0;
        }
    }
}
