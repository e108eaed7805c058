/*
 * Base class for search tags, whose names are shown in proper-noun casing. Setting ToggleTag to
 * null calls OnTagRemoved, and setting it to a non-null value calls OnTagAdded. Changing IsActive
 * calls Activate or Deactivate only when the value really changes.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search.Extensions;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    public abstract class SearchTag : SearchableTag
    {
        private ToggleTag _toggleTag;
        private bool _isActive;

        public abstract TagGrouping TagGrouping { get; }

        protected abstract void Activate();
        protected abstract void Deactivate();

        public ToggleTag ToggleTag
        {
            get => _toggleTag;
            set
            {
                // Swapping one toggle for another runs only OnTagAdded. Setting null twice runs
                // OnTagRemoved twice.
                if (value == null)
                {
                    OnTagRemoved();
                }

                _toggleTag = value;

                if (_toggleTag != null)
                {
                    OnTagAdded();
                }
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                var oldValue = _isActive;
                _isActive = value;

                // Setting the same value again does nothing, for example true to true. Only false
                // to true activates, and only true to false deactivates.
                if (!oldValue && _isActive) Activate();
                else if (oldValue && !_isActive) Deactivate();
            }
        }

        protected SearchTag(string name, bool isActive) : base(name.ToProperNounCasing())
        {
            // Written to the field directly, so constructing a tag never runs Activate.
            _isActive = isActive;
        }

        protected virtual void OnTagAdded() { }
        protected virtual void OnTagRemoved() { }

        public virtual void OnHighlighted() { }
    }
}
