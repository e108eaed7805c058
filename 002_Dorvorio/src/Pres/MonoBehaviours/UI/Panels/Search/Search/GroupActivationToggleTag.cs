/*
 * A Layers search tag with two separate effects for one named group: adding or removing the tag
 * shows or hides the group's objects through GroupActivation, and switching IsActive turns map
 * icon highlighting for that group on or off.
 */
using Dorvorio.Pres.MonoBehaviours.Map.Content;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    public class GroupActivationToggleTag : SearchTag
    {
        public override TagGrouping TagGrouping => TagGrouping.Layers;
        public string GroupName { get; }

        /// <summary>
        /// Starts inactive, so highlighting stays off until IsActive is set.
        /// </summary>
        public GroupActivationToggleTag(string tagName, string groupName) : base(tagName, false)
        {
            GroupName = groupName;
        }

        protected override void Activate()
        {
            MapObjectIcon.SetGroupHighlighted(GroupName, true);
        }

        protected override void Deactivate()
        {
            MapObjectIcon.SetGroupHighlighted(GroupName, false);
        }

        protected override void OnTagAdded()
        {
            GroupActivation.SetGroupActive(GroupName, true);
        }

        protected override void OnTagRemoved()
        {
            // IsActive is cleared first, so an active tag runs Deactivate and removes the
            // highlight before the group is hidden.
            IsActive = false;
            GroupActivation.SetGroupActive(GroupName, false);
        }
    }
}
