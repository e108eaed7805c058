/*
 * Base model for one filter: it keeps the selected value, the value last applied from a cloud
 * query, and watchable flags (active, loading, default, can-reset) that the UI can observe. Init
 * must run after construction; it registers the filter with its content's collection and wires the
 * event chain. A new CurrentValue raises OnChanged, which runs HandleValueChange to either reset
 * the filter or ask the CloudFilterHandler to run the value. The handler reports back through
 * OnCloudFilterFinished, which pushes result ids into FilterManager or rolls the value back.
 * Subclasses define what counts as default or off, and may restrict values, validate options and
 * adjust returned values.
 */
using System;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;

namespace Dorvorio.Core.Filters
{
    public abstract partial class FilterModel<TOptionsModel, TValue> : IFilterModel, IEquatable<FilterModel<TOptionsModel, TValue>>, IDisposable
    {
        public          Action                  OnReset;
        public          Action                  OnValueChanged { get; set; }
        public          Action                  OnOptionsChanged;
        public abstract FilterType              Type { get; }
        public          FilterVersion           Version => _filter.Version;
        public          string                  Name => _filter.Name;
        public          string                  Description => _filter.Description;
        public          Guid                    ContentId => _filter.ContentId;
        public          DataType                DataType => _filter.DataType;
        public          System.Collections.Generic.List<string> ContentTypes => _filter.ContentTypes;
        protected abstract DataTypeContent           Content { get; set; }
        public             FilterCollection          Collection    => Content.Filters;
        public             FilterGroup               FilterGroup { get; }
        public             bool                      HasGroup => FilterGroup != null;
        private readonly   IFilterBase               _filter;
        protected          TValue                    CurrentAppliedValue { get; private set; }
        private            TValue                    _currentValue;

        public TValue CurrentValue
        {
            get => _currentValue;
            protected set
            {
                // Setting an equal value does nothing, so no events fire. After a change, the
                // value-changed chain runs first and IsDefault is refreshed only afterwards, so
                // OnChanged handlers run before IsDefault reflects the new value.
                if (_currentValue != null && value.Equals(_currentValue)) return;

                _currentValue = value;
                _onValueChanged?.Invoke(value);
                RefreshIsDefault();
            }
        }

        public TOptionsModel                       OptionRange { get; private set; }
        public TValue                              DefaultValue { get; protected set; }
        public bool                                IsValid { get; private set; }
        private Action<TValue>                     _onValueChanged;
        public event Action<TValue, bool>          OnChanged;
        public       BoolWatchable                 IsActive { get; } = new BoolWatchable();
        public       BoolWatchable                 IsLoading { get; } = new BoolWatchable();
        public       BoolWatchable                 IsInitialized { get; } = new BoolWatchable();
        public       BoolWatchable                 CanReset { get; } = new BoolWatchable();
        public       BoolWatchable                 IsDefault { get; } = new BoolWatchable();
        private      CloudFilterHandler<TValue>    _filterHandler;
        /// <summary>
        /// The filter's own on/off switch; the effective state in IsActive also requires validity
        /// and the collection-wide switch.
        /// </summary>
        public       bool                          IsActiveSelf = true;

        private void RefreshIsLoading()
        {
            // Loading means the filter is on, the chosen value has not yet been applied, and the
            // handler still has requests pending.
            IsLoading.Value = IsActive.Value && !CurrentValue.Equals(CurrentAppliedValue) && _filterHandler.HasPendingFilters;
        }

        private void RefreshCanReset()
        {
            // Reset is offered when the filter is off or its value is not default; an active
            // filter at its default has nothing to reset.
            CanReset.Value = !(bool)IsActive || !(bool)IsDefault;
        }

        private void RefreshIsDefault()
        {
            IsDefault.Value = IsDefaultOrOffValue(CurrentValue);
        }

        protected abstract bool IsDefaultOrOffValue(TValue value);

        /// <summary>
        /// Starts with the default as the initial value.
        /// </summary>
        protected FilterModel(TOptionsModel options, TValue defaultValue,
            IFilterBase    filter, CloudFilterHandler<TValue> cloudFilterHandler)
        : this(options, defaultValue, defaultValue, filter, cloudFilterHandler) { }

        protected FilterModel(TOptionsModel options, TValue defaultValue, TValue initialValue,
            IFilterBase    filter, CloudFilterHandler<TValue> filterHandler
        )
        {
            _filter = filter;

            // The group is looked up only when the filter names one; otherwise FilterGroup stays
            // null and HasGroup is false.
            if (filter.FilterGroupId != Guid.Empty)
            {
                FilterGroup = FilterManager.Instance.GetFilterGroup(filter.FilterGroupId);
            }

            _currentValue        = initialValue;
            OptionRange          = options;
            DefaultValue         = defaultValue;
            _filterHandler       = filterHandler;
        }

        /// <summary>
        /// Must be called once by the subclass after construction; because handlers are attached
        /// with +=, a second call would attach each of them twice.
        /// </summary>
        protected void Init(DataTypeContent content)
        {
            Content = content;

            Content.Filters.AddFilter<TOptionsModel, TValue>(this);

            // Treats the initial value as already applied, so HandleValueChange queries the cloud
            // only once the value moves away from it.
            CurrentAppliedValue = CurrentValue;

            RefreshIsDefault();

            _filterHandler.OnGotFilterResult += OnCloudFilterFinished;

            // Options are validated before RefreshActive, because SetActive requires IsValid for
            // the filter to become active.
            IsValid = ValidateAndUpdateNewOptions(OptionRange);

            // Runs before the IsActive handlers below are attached, so this first activation does
            // not reach OnActiveChanged or start a cloud query.
            RefreshActive();

            IsActive.OnChanged += isActive => { OnChanged?.Invoke(CurrentValue, isActive); };
            IsActive.OnChanged += OnActiveChanged;

            // Chain for value edits: the CurrentValue setter raises _onValueChanged, which raises
            // OnChanged with the combined active state. OnChanged in turn raises the parameterless
            // OnValueChanged and runs HandleValueChange.
            _onValueChanged += value => { OnChanged?.Invoke(value, IsActive); };
            OnChanged       += (_, _) => { OnValueChanged?.Invoke(); };

            OnChanged += HandleValueChange;

            // CanReset depends on both flags, so it is recomputed whenever either one changes.
            foreach (BoolWatchable watchable in new[]
                     {
                         IsActive, IsDefault
                     })
            {
                watchable.OnValueChanged += RefreshCanReset;
            }
        }

        public void RefreshActive()
        {
            SetActive(IsActiveSelf);
        }

        /// <summary>
        /// Ignored once Delete has started. The effective state is the AND of validity, the own
        /// switch, the collection-wide switch and the argument; for example, with IsActiveSelf true
        /// but Content.Filters.IsActive false, the filter stays off.
        /// </summary>
        public void SetActive(bool isActive)
        {
            if (IsDeleting)
            {
                return;
            }
            IsActive.Value = IsValid && IsActiveSelf && Content.Filters.IsActive && isActive;
            RefreshIsLoading();
        }

        private void OnActiveChanged(bool isActive)
        {
            // Turning on re-runs a non-default value. Turning off clears this filter's results in
            // FilterManager and records the default as the applied value.
            if (isActive)
            {
                if (!IsDefaultOrOffValue(CurrentValue))
                {
                    _filterHandler.TryRunFilter(CurrentValue);
                }
            }
            else
            {
                FilterManager.Instance.ResetFilter(DataType, ContentId);
                CurrentAppliedValue = DefaultValue;
            }

            RefreshIsLoading();
        }

        /// <summary>
        /// Sets the filter's own switch and its value. The value is first brought within the
        /// options (RestrictedValue); one the options do not include is ignored. The value is set
        /// before the switch is applied, so turning the filter on runs the new value, not the old.
        /// </summary>
        public void SetValue(TValue value, bool isActive)
        {
            var restricted = RestrictedValue(value);
            if (!Includes(restricted)) return;

            IsActiveSelf = isActive;
            CurrentValue = restricted;
            RefreshActive();
        }

        /// <summary>
        /// Passes the combined IsActive state converted to bool, so when the filter is off for
        /// another reason (invalid, or the collection is off), the own switch becomes false as
        /// well.
        /// </summary>
        public void SetValue(TValue value)
        {
            SetValue(value, IsActive);
        }

        public void SetValue(FilterSetting<TValue> setting)
        {
            SetValue(setting.Value, setting.IsActive);
        }

        /// <summary>
        /// Compares against the own switch, not the combined active state.
        /// </summary>
        public bool EqualsSettings(FilterSetting<TValue> setting)
        {
            return setting.IsActive == IsActiveSelf && setting.Value.Equals(CurrentValue);
        }

        /// <summary>
        /// Hook for subclasses to bring a value into the options; the base returns it unchanged.
        /// </summary>
        protected virtual TValue RestrictedValue(TValue value)
        {
            return value;
        }

        /// <summary>
        /// Hook deciding whether SetValue accepts a value; the base accepts all values.
        /// </summary>
        protected virtual bool Includes(TValue value)
        {
            return true;
        }

        /// <summary>
        /// The result becomes IsValid during Init; the base treats every option set as valid.
        /// </summary>
        protected virtual bool ValidateAndUpdateNewOptions(TOptionsModel options)
        {
            return true;
        }

        /// <summary>
        /// The default is recorded as applied first, so the value change made by SetValue is not
        /// sent to the cloud. When the default counts as default or off, HandleValueChange calls
        /// ResetFilter again. In that nested call the value is already the default, so the
        /// CurrentValue setter returns early and the nesting stops after one level.
        /// </summary>
        public void ResetFilter()
        {
            CurrentAppliedValue = DefaultValue;
            SetValue(DefaultValue, true);
            FilterManager.Instance.ResetFilter(DataType, ContentId);

            // OnReset fires only if IsDefault is true at this point.
            if (IsDefault) OnReset?.Invoke();
            RefreshIsLoading();
        }

        public System.Action OnDeleting { get; set; }

        /// <summary>
        /// Skips inactive filters, since OnActiveChanged handles the switch to on. A default or off
        /// value resets the filter instead of querying, and a value equal to the applied one is not
        /// sent again.
        /// </summary>
        private void HandleValueChange(TValue value, bool isActive)
        {
            if (!isActive)
            {
                return;
            }

            if (IsDefaultOrOffValue(value))
            {
                ResetFilter();
            }
            else if (!CurrentAppliedValue.Equals(value))
            {
                _filterHandler.TryRunFilter(value);
            }

            RefreshIsLoading();
        }

        /// <summary>
        /// Results for a value that is no longer selected are dropped, so a late reply for an older
        /// choice cannot overwrite a newer one. On success, the ids go to FilterManager (scoped to
        /// ContentTypes when the filter has them) and the value becomes the applied one. On
        /// failure, CurrentValue is put back to the applied value. That change runs
        /// HandleValueChange, which does not re-query because the value equals the applied one, or
        /// resets the filter if the value is default or off.
        /// </summary>
        private void OnCloudFilterFinished(TValue value, Guid[] result, bool success)
        {
            value = FixAppliedValueFromCloud(value, result, success);
            if (!CurrentValue.Equals(value)) return;
            Debug.Log($"{ContentId} OnCloudFilterFinished: results: {result?.Length}, success: {success}");

            if (success)
            {
                if(ContentTypes != null)
                {
                    FilterManager.Instance.ApplyFilterResult(DataType, ContentTypes , ContentId, result);
                }
                else
                {
                    FilterManager.Instance.ApplyFilterResult(DataType, ContentId, result);
                }
                CurrentAppliedValue = value;
            }
            else
            {
                CurrentValue = CurrentAppliedValue;
            }

            RefreshIsLoading();
        }

        /// <summary>
        /// Hook letting a subclass change the value that a result is matched against; the base
        /// returns it unchanged.
        /// </summary>
        protected virtual TValue FixAppliedValueFromCloud(TValue value, Guid[] result, bool success) => value;

        /// <summary>
        /// This is used to check if status of the filter, if the filter is loading
        ///  when filter is deleted it should stop working
        /// </summary>       
        public bool  IsDeleting { get; private set; }

        /// <summary>
        /// IsDeleting is set first, so any SetActive call made by OnDeleting handlers or afterwards
        /// is ignored; then the listeners are dropped.
        /// </summary>
        public void Delete()
        {
            IsDeleting = true;
            OnDeleting?.Invoke();
            Dispose();
        }

        /// <summary>
        /// Detaches from the cloud handler so late results no longer reach this model, and clears
        /// the watchable listeners and public callbacks.
        /// </summary>
        public void Dispose()
        {
            IsActive.RemoveAllListeners();
            IsLoading.RemoveAllListeners();
            IsDefault.RemoveAllListeners();
            CanReset.RemoveAllListeners();
            _filterHandler.OnGotFilterResult -= OnCloudFilterFinished;
            _onValueChanged      = null;
            OnChanged            = null;
            OnReset              = null;
            OnValueChanged       = null;
            OnOptionsChanged     = null;
        }

        /// <summary>
        /// Two models are equal when they wrap equal filter definitions; GetHashCode hashes the
        /// same object, which keeps the two consistent.
        /// </summary>
        public bool Equals(FilterModel<TOptionsModel, TValue> other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Equals(_filter, other._filter);
        }

        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact type match is required, so a subclass instance never equals a base-typed or
            // sibling instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((FilterModel<TOptionsModel, TValue>)obj);
        }

        public override int GetHashCode()
        {
            return _filter == null ? 0 : _filter.GetHashCode();
        }
    }
}
