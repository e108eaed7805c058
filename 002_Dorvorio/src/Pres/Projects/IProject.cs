using System;
using System.Collections.Generic;

namespace Dorvorio.Pres.Projects
{
    /// <summary>
    /// A project: its ids, name, description and users, and the edits made to them.
    /// </summary>
    public interface IProject
    {
        int Id { get; }
        Guid Guid { get; }
        string Name { get; }
        string Description { get; }
        IEnumerable<string> Users { get; }

        void Rename(string newName);
        void AddUser(string user);
        void RemoveUser(string user);
        void EditDescription(string description);
    }

    /// <summary>
    /// The project that is active.
    /// </summary>
    public interface IActiveProject
    {
    }

    /// <summary>
    /// The user's projects: the active one, all of them and their names.
    /// </summary>
    public interface IProjects
    {
        IActiveProject Active { get; }
        IEnumerable<string> Names { get; }
        IEnumerable<IProject> All { get; }

        void ActivateAt(int index);
        void AddAndActivate(string userName);
    }
}
