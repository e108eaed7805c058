/*
 * Keeps a static, case-insensitive registry of named groups, each holding an active flag and the
 * components registered under that name. Each component joins its group in Awake, switches its
 * game object to the group's current state, and leaves the group in OnDestroy. SetGroupActive
 * changes a group's flag and, only when the flag actually changes, sets the active state of every
 * registered member. A group never switched on starts inactive, so its members hide themselves as
 * soon as they wake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    /// <summary>
    /// A customized (de)activator to be used by searching, which searches for groups with a specific name and activates or deactivates every object in a group.
    /// </summary>
    [DisallowMultipleComponent]
    public class GroupActivation : MonoBehaviour
    {
        [SerializeField]
        private string _groupName;
        private string GroupName => _groupName;

        /// <summary>
        /// Shared by every instance in every scene. Keys ignore case, so "Shops" and "shops" are
        /// the same group. Entries are never removed, even after a group loses all its members.
        /// </summary>
        private static readonly Dictionary<string, ActivationGroup> _groups = new Dictionary<string, ActivationGroup>(StringComparer.InvariantCultureIgnoreCase);

        public void Awake()
        {
            var group = GetGroup();
            group.Objects.AddLast(this);

            // A new group is inactive, so a member that wakes before any SetGroupActive(name,
            // true) call is hidden at once.
            gameObject.SetActive(group.IsActive);
        }

        public void OnDestroy()
        {
            var group = GetGroup();
            group.Objects.Remove(this);
        }

        public static void SetGroupActive(string groupName, bool isActive)
        {
            var group = GetGroup(groupName);

            // An unchanged state skips the loop over members. A call with an unknown name still
            // creates the group, so members that wake later take the requested state.
            if (group.IsActive != isActive)
            {
                group.IsActive = isActive;

                foreach (var item in group.Objects)
                {
                    item.gameObject.SetActive(isActive);
                }
            }
        }

        public static IEnumerable<GameObject> GetObjectsInGroup(string groupName)
        {
            // Unlike SetGroupActive, this lookup does not create a missing group, and an unknown
            // name gives an empty sequence. The Select is lazy, so members are read only when the
            // result is enumerated.
            return GetGroupOrNull(groupName)?.Objects.Select(x => x.gameObject) ?? Enumerable.Empty<GameObject>();
        }

        private ActivationGroup GetGroup()
        {
            return GetGroup(GroupName);
        }

        private static ActivationGroup GetGroup(string groupName)
        {
            if (!_groups.TryGetValue(groupName, out var group))
            {
                group = new ActivationGroup();
                _groups[groupName] = group;
            }

            return group;
        }

        private static ActivationGroup GetGroupOrNull(string groupName)
        {
            _groups.TryGetValue(groupName, out var group);
            return group;
        }

        /// <summary>
        /// Per-name state: IsActive starts false, and Objects keeps members in the order they
        /// registered.
        /// </summary>
        private class ActivationGroup
        {
            public bool IsActive { get; set; }

            public LinkedList<GroupActivation> Objects { get; } = new LinkedList<GroupActivation>();
        }
    }
}
