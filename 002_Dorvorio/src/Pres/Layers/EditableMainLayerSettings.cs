/*
 * Holds one main layer's settings in an editable, observable form. Each property reads and writes
 * a watchable field, and every watchable change is passed on to this instance's OnChanged and to
 * the shared static OnAnyChanged. ChangeTo copies another settings object in, merging sublayers by
 * ContentId, and raises OnChanged once more at the end if anything moved. EnsureSubLayerSetting
 * gets or creates the sublayer for an id and chains its OnChanged to this object. MoveSettings
 * hands a sublayer to another parent and moves that change subscription along with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.Layers
{
    public class EditableMainLayerSettings : IMainLayerSettings, IContentModel
    {
        /// <summary>
        /// Shared by all instances: the constructor makes every watchable of every instance invoke
        /// it, next to that instance's own OnChanged.
        /// </summary>
        public static Action OnAnyChanged;

        public Action OnChanged { get; set; }
        public string ContentType => "Layer";

        public Guid ContentId { get; }

        /// <summary>
        /// The getters rely on the watchable turning into its value type; the setters write Value,
        /// so assigning a property fires the watchable's listeners and so OnChanged.
        /// </summary>
        public bool IsEnabled  { get { return WatchableIsEnabled; } set { WatchableIsEnabled.Value = value; } }
        public string LayerName  { get { return WatchableName; } set { WatchableName.Value = value; } }
        public int OrderIndex { get { return WatchableOrderIndex; } set { WatchableOrderIndex.Value = value; } }
        public Guid LayerAbove { get { return WatchableLayerAbove; } set { WatchableLayerAbove.Value = value; } }
        public Guid LayerBelow { get { return WatchableLayerBelow; } set { WatchableLayerBelow.Value = value; } }
        public IEnumerable<ISubLayerSettings> SubLayers => WatchableSubLayers;
        /// <summary>
        /// Looks for an existing sublayer with layerId; failing that, it falls back to the
        /// LayerManager default settings for dataType.
        /// </summary>
        public EditableSubLayerSettings EnsureSubLayerSetting(Guid layerId, DataType dataType)
        {
            var current = (WatchableSubLayers.FirstOrDefault(s=> s.ContentId.Equals(layerId)) as ISubLayerSettings
                          ?? Singleton<LayerManager>.Instance.DefaultLayerSettings.GetSettings(dataType));
            // A found or default value that is not already editable is copied into a new
            // EditableSubLayerSettings, so callers always get an editable object.
            var result = (current as EditableSubLayerSettings) ?? new EditableSubLayerSettings(current.ContentId, current.DataType).ChangeTo(current);
            // Default settings carry their own id and type, so both are overwritten with the
            // requested ones before the object is stored.
            result.ContentId = layerId;
            result.DataType = dataType;
            // The sublayer is added and subscribed only when it is not yet in the list, so calling
            // this again with the same id attaches no second TriggerChanged.
            if (!WatchableSubLayers.Contains(result))
            {
                WatchableSubLayers.Add(result);
                // Uses the named TriggerChanged so MoveSettings can later detach it from this
                // parent.
                result.OnChanged += TriggerChanged;
            }

            return result;
        }
        

        public readonly BoolWatchable WatchableIsEnabled = new BoolWatchable();
        public readonly Watchable<string> WatchableName = new Watchable<string>("");
        public readonly IntWatchable WatchableOrderIndex = new IntWatchable();

        public readonly SWatchable<Guid> WatchableLayerAbove = new SWatchable<Guid>();
        public readonly SWatchable<Guid> WatchableLayerBelow = new SWatchable<Guid>();

        public readonly WatchableList<EditableSubLayerSettings> WatchableSubLayers = new WatchableList<EditableSubLayerSettings>();
        

        public readonly BoolWatchable WatchableIsExpanded = new BoolWatchable();
        public bool IsExpanded  { get { return WatchableIsExpanded; } set { WatchableIsExpanded.Value = value; } }
        
        /// <summary>
        /// MainLayer reads this in its constructor: only when it is true do later name changes call
        /// LayerManager.RenameRootObject.
        /// </summary>
        public bool IsEditable { get; set; } = false;

        public EditableMainLayerSettings(Guid id)
        {
            ContentId = id;
            // The list itself is watched here as well, separately from the OnChanged subscriptions
            // added to each sublayer item.
            foreach (var watchable in new IWatchable[]
                     {
                         WatchableIsEnabled,
                         WatchableName,
                         WatchableOrderIndex,
                         WatchableLayerAbove,
                         WatchableLayerBelow,
                         WatchableIsExpanded,
                         WatchableSubLayers,
                     })
            {
                watchable.OnValueChanged += () => OnChanged?.Invoke();
                watchable.OnValueChanged += () => OnAnyChanged?.Invoke();
            }
        }

        public EditableMainLayerSettings ChangeTo(IMainLayerSettings settings)
        {
             // A null source is logged and leaves this object unchanged.
             if (settings == null)
            {
                Debug.LogWarning($"{LayerName}: EditableMainLayerSettings.ChangeTo: settings is null");
                return this;
            }
            var newChanges = false;
            // markChanged is subscribed only for the length of the copy: any Set that fires its
            // watchable reaches OnChanged and flips newChanges, and it is removed again before the
            // final notification.
            Action markChanged = () => newChanges = true;
            OnChanged += markChanged;

            WatchableName.Set(settings.LayerName);
            WatchableIsEnabled.Set(settings.IsEnabled);
            WatchableIsExpanded.Set(settings.IsExpanded);
            WatchableOrderIndex.Set(settings.OrderIndex);
            WatchableLayerAbove.Set(settings.LayerAbove);
            WatchableLayerBelow.Set(settings.LayerBelow);
            
            // Sublayers are matched by ContentId: unknown ones are added, known ones are updated
            // in place, and sublayers missing from the source are kept.
            foreach (var ls in settings.SubLayers)
            {
                var current = WatchableSubLayers.FirstOrDefault(s => s.ContentId == ls.ContentId);
                if (current == null)
                {                    
                    var result = (ls as EditableSubLayerSettings) ?? new EditableSubLayerSettings(ls.ContentId, ls.DataType).ChangeTo(ls);
                    WatchableSubLayers.Add(result);
                    result.OnChanged += () => OnChanged?.Invoke();
                }
                else
                {
                    (current as EditableSubLayerSettings).ChangeTo(ls);
                }
            }
            OnChanged -= markChanged;
            // Listeners have already seen each field change; this adds one closing notification,
            // sent only when at least one value changed.
            if (newChanges)
                OnChanged?.Invoke();
            
            return this;            
        }

        /// <summary>
        /// A named method rather than a lambda, so the same delegate can be removed again with -=.
        /// </summary>
        private void TriggerChanged()
        {
            OnChanged?.Invoke();
        }

        public static void MoveSettings(EditableSubLayerSettings layer, EditableMainLayerSettings fromParent, EditableMainLayerSettings toParent)
        {
            // Moving a sublayer to its own parent does nothing.
            if (fromParent == toParent) return;
            // The old subscription is removed only if the sublayer was actually in fromParent's
            // list; it is then always added to toParent and chained to toParent's TriggerChanged.
            if (fromParent.WatchableSubLayers.Remove(layer))
            {
                layer.OnChanged -= fromParent.TriggerChanged;
            }
            toParent.WatchableSubLayers.Add(layer);
            layer.OnChanged += toParent.TriggerChanged;
        }
    }
}
