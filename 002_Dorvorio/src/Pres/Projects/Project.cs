/*
 * Models a project with an id, a guid, a name, a description and a list of user names. Rename,
 * AddUser and RemoveUser each change the data and then call MarkModified, which records the
 * current user on the audit info and calls Save. EditDescription changes the description without
 * touching the audit info.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.AuditInfo;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Presentations;
using Dorvorio.Shared.Models.Generic.AuditInfo;

namespace Dorvorio.Pres.Projects
{
    public class Project : IProject, IAuditable
    {
        #region Not implemented

        private readonly List<string> _userList = new List<string>();
        public int Id { get; }

        public Guid Guid { get; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public IEnumerable<string> Users => _userList;

        public AuditInfo AuditInfo { get; }

        public Project(int id, Guid guid, string name, string description)
        {
            Id = id;
            Guid = guid;
            Name = name;
            Description = description;
            // Every project starts with AuditInfo.Empty; MarkModified later passes this same
            // property to the audit helper.
            AuditInfo = AuditInfo.Empty;
        }

        private void Save()
        {
        }
        
        #endregion
        
        public void Rename(string newName)
        {
            Name = newName;
            MarkModified();
        }

        public void AddUser(string user)
        {
            // List semantics: duplicate names are kept.
            _userList.Add(user);
            MarkModified();
        }

        public void RemoveUser(string user)
        {
            // Marks the project modified even when the user was not in the list.
            _userList.Remove(user);
            MarkModified();
        }

        public void EditDescription(string description)
        {
            // Bypasses MarkModified, so the audit info does not change.
            Description = description;
        }

        private void MarkModified()
        {
            AuditInfoUtils.MarkModifiedByCurrentUser(AuditInfo);
            Save();
        }
    }
}
