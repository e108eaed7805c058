/*
 * Exposes the IProjects members: the active project, project names, all projects, and entry points
 * to activate by index or add for a user.
 */
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;

namespace Dorvorio.Pres.Projects
{
    public class Projects : IProjects
    {
        public IActiveProject Active { get; }

        public IEnumerable<string> Names { get; }
        public IEnumerable<IProject> All { get; }

        public void ActivateAt(int index)
        {
        }

        public void AddAndActivate(string userName)
        {
        }
    }
}
