/*
 * Groups the filters of one named section for a data type and derives two flags from them. IsValid
 * is true while the section holds at least one filter, and IsLoading is true while any of its
 * filters is loading. A filter leaves the section when it raises OnDeleting. Dispose clears
 * listeners only from the section's own two watchables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Watchables;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.Content
{
    public class FilterSubSection : IDisposable
    {
        public string Name { get; }            
        public readonly BoolWatchable IsValid = new ();
        
        public Guid Id { get; }
        public DataType DataType { get; }
        public readonly List<IFilterModel> Filters = new ();
        public readonly BoolWatchable IsLoading = new();
        
        private Action<bool> _isFilterDeleted;

        public FilterSubSection(string name, Guid id, DataType dataType)
        {
            Name = name;
            Id = id;
            DataType = dataType;
        }

        private void RefreshIsLoading()
        {
            // Recomputed whenever any member filter's loading flag changes, and again after a
            // removal, so a filter that leaves while loading cannot keep the section marked as
            // loading.
            IsLoading.Value = Filters.Any(f => (bool)f.IsLoading);
        }
     
        internal void AddFilter(IFilterModel filter)
        {
            Filters.Add(filter);
            filter.IsLoading.OnValueChanged += RefreshIsLoading;
            // The filter removes itself from this section when it is deleted, which updates both
            // flags.
            filter.OnDeleting += () => RemoveFilter(filter);
            EvaluateSubSection();
        }

        private void RemoveFilter(IFilterModel filter)
        {
            Filters.Remove(filter);
            filter.IsLoading.OnValueChanged -= RefreshIsLoading;
            RefreshIsLoading();
            EvaluateSubSection();
        }
        
        private void EvaluateSubSection()
        {
            IsValid.Value = Filters.Count >= 1;
        }

        /// <summary>
        /// The handlers attached to each filter in AddFilter stay in place here; only this
        /// section's own listeners are cleared.
        /// </summary>
        public void Dispose()
        {
            IsValid.RemoveAllListeners();
            IsLoading.RemoveAllListeners();
        }
    }
}
