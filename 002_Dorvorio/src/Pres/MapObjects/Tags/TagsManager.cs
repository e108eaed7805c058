/*
 * Owns the list of tags, the active tag and the current tag visibility mode, and applies them to
 * map objects. Init builds the icon table, restores saved tags, makes sure at least one tag exists
 * and picks the first as active. Only after that does it hook saving to OnTagsUpdate. Tagging goes
 * through TagMapObject and UnTagMapObject, which edit a tag's watched list. That list calls back
 * into UpdateTagVisibility, and OnTagsUpdate schedules a delayed write of all tags to the data
 * settings. Visibility is computed for each object as a predicate handed to the object, together
 * with an override state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Startup;
using Sirenix.Utilities;
using UnityEngine;


namespace Dorvorio.Pres.MapObjects.Tags
{
    
    public class TagsManager : AbstractManager
    {
        /// <summary>
        /// Kept in registration order. The first entry becomes active after Init and when the
        /// active tag is deleted.
        /// </summary>
        public readonly List<MapObjectTag> Tags = new List<MapObjectTag>();
        
        /// <summary>
        /// The global mode. Each tag's own VisibilityControlType decides whether that tag takes
        /// part in the mode.
        /// </summary>
        public readonly SWatchable<TagVisibilityControlType> VisibilityType = new SWatchable<TagVisibilityControlType>();

        public Action OnTagsUpdate;
        public Action<MapObjectTag> OnTagAdded;
        public Action<MapObjectTag> OnTagRemoved;
        public Action<MapObject> OnTagged;
        public Action<MapObject> OnUnTagged;

        private MapObjectTag _activeTag;
        public Action<MapObjectTag> OnActiveTagChange;
        public Action<MapObjectTag> OnTagVisibilityChanged;

        private static TagsManager _instance;

        public bool ExclusiveTagVisibilityOn => false;

        public static TagsManager Instance => GetInstance(ref _instance);
        
        /// <summary>
        /// Keys 0 to 9 map to the ten UI icons in the order listed in Init, and a tag's IconId
        /// indexes this table.
        /// </summary>
        public Dictionary<int, Sprite> Icons { get; private set;  }
        
        protected override void Init()
        {
            _dataSettings = ApplicationSettings.DataSettings;
            
            // Stays set until Init ends, so a save that comes due during Init re-arms its timer
            // instead of writing.
            _pauseTagSaving = true;

            Icons = new Dictionary<int, Sprite>();
            UserInterfaceIconSet uiIcons = ApplicationSettings.Theme.UiStyle.UiIcons;
            Sprite[] sprites = new[]
            {
                uiIcons.Star,
                uiIcons.Heart,
                uiIcons.Circle,
                uiIcons.Square,
                uiIcons.TiltedSquare,
                uiIcons.Triangle,
                uiIcons.ThumbsUp,
                uiIcons.ThumbsDown,
                uiIcons.Trash,
                uiIcons.NotVisible,
            };

            for (int i = 0; i < sprites.Length; i++)
            {
                Icons.Add(i, sprites[i]);
            }
            
            
            if (_dataSettings.MapObjectTags != null)
            {
                LoadTags(_dataSettings.MapObjectTags);
            }
            
            // Makes sure a tag exists, so the active tag is set after Init. Icon 0 is the first
            // sprite in the table.
            if (!Tags.Any())
            {
                // Create first tag
                NewTag("Star", "Default tag", 0, Color.yellow);
            }

            SetActiveTag(Tags.FirstOrDefault());

            Singleton<ContentManager>.Instance.OnMapObjectCollectionChanged += UpdateAllTagsReferences;
            // Subscribed after loading, so restoring tags does not by itself schedule a save.
            OnTagsUpdate += DirtySaveTags;

            _pauseTagSaving = false;

        }

        private void LoadTags(MapObjectTag[] tags)
        {
            foreach (var tag in tags)
            {
                LoadTag(tag);
            }
            OnTagsUpdate?.Invoke();
        }

        private void LoadTag(MapObjectTag source)
        {
            // Wrapped in a new tag, so the instance read from settings is not the one registered.
            MapObjectTag tag = new MapObjectTag(source);
            RegisterTag(tag);
        }

        public MapObjectTag NewTag(TagProperties tagProperties)
        {
            return NewTag(tagProperties.Name, tagProperties.Description, tagProperties.IconIndex, tagProperties.Color);
        }

        public MapObjectTag NewTag(string tagName, string description, int spriteId, Color color)
        {
            MapObjectTag tag = new MapObjectTag(Guid.NewGuid(), tagName, description, color, spriteId);
            
            RegisterTag(tag);
            
            OnTagsUpdate?.Invoke();
            OnTagAdded?.Invoke(tag);
            return tag;
        }

        private void RegisterTag(MapObjectTag tag)
        {
            Tags.Add(tag);
            // Any tag edit or membership change is reported as a general tags update, which
            // schedules a save once Init has run.
            tag.OnChanged += () =>
            {
                OnTagsUpdate?.Invoke();
            };
        }

        public void DeleteTag(MapObjectTag tag)
        {
            // Walks backwards because each UnTagMapObject call removes the element at the current
            // index.
            int count = tag.ReferencedTaggedMapObjects.Count();
            for (int i = count - 1; i >= 0; i--)
            {
                var o = tag.ReferencedTaggedMapObjects.ElementAt(i);
                UnTagMapObject(tag, o);
            }

            // Listeners are told before the tag leaves Tags.
            OnTagRemoved?.Invoke(tag);
            Tags.Remove(tag);
            // With no tag left the active tag stays, as listeners and ToggleTagged need a tag.
            if (_activeTag == tag && Tags.Any())
            {
                SetActiveTag(Tags.FirstOrDefault());
            }
            OnTagsUpdate?.Invoke();
        }
        
        private bool _pauseTagSaving;

        private IDataSettings _dataSettings;

        private void DirtySaveTags()
        {
            // Schedules SaveTags on a named timer with a delay argument of 5, using the same id
            // for every change.
            InputHandler.Instance.CallTimerId("save-tags-prefs", 5f, SaveTags);
        }
        
        private void SaveTags()
        {
            if(_pauseTagSaving)
            {
                DirtySaveTags();
                return;
            }
            
            // Stores the live tag objects into the settings, not copies of them.
            _dataSettings.MapObjectTags = Tags.ToArray();
        }

        public void SetActiveTag(MapObjectTag tag)
        {
            // Accepts null, as FirstOrDefault would give for an empty list.
            _activeTag = tag;
            OnActiveTagChange?.Invoke(tag);
        }

        public void ToggleTagged(MapObject mapObject)
        {
            // Uses whichever tag SetActiveTag set last.
            ToggleTagged(_activeTag, mapObject);
        }

        public void TagMapObject(MapObjectTag tag, MapObject mapObject)
        {
            // If the object already carries this tag, the call only logs, so no events fire for a
            // duplicate.
            foreach (var t in GetTags(mapObject))
            {
                if (t == tag)
                {
                    Debug.Log($"Can't tag, '{mapObject.Name}' is already tagged with {tag.Name}");
                    return;
                }
            }
            
            tag.ReferencedTaggedMapObjects.Add(mapObject);
            OnTagged?.Invoke(mapObject);
            OnTagsUpdate?.Invoke();
        }

        public void UnTagMapObject(MapObjectTag tag, IMapObjectIdentifier mapObject)
        {
            bool containsTag = false;
            foreach (var t in GetTags(mapObject))
            {
                if (t == tag)
                {
                    containsTag = true;
                    break;
                }
            }

            if (!containsTag)
            {
                Debug.Log($"Can't untag, '{mapObject.NameRef}' is not tagged with {tag.Name}");
                return;
            }

            // Removal goes through the watched list, so the tag's callback updates its membership
            // and the object's visibility.
            tag.ReferencedTaggedMapObjects.Remove(mapObject);
            // Reference is null when the identifier is not resolved, so listeners can receive
            // null.
            OnUnTagged?.Invoke(mapObject.Reference);
            OnTagsUpdate?.Invoke();
        }

        public void ToggleTagged(MapObjectTag tag, MapObject mapObject)
        {
            // Contains picks the branch, and UnTagMapObject or TagMapObject then checks again
            // through GetTags.
            if (tag.ReferencedTaggedMapObjects.Contains(mapObject))
            {
                UnTagMapObject(tag, mapObject);
            }
            else
            {
                TagMapObject(tag, mapObject);
            }
        }

        private static List<MapObjectTag> _tagCache = new List<MapObjectTag>();
        /// <summary>
        /// Returns one shared static list that each call clears and refills, so a result must be
        /// used or copied before the next call. Members are matched by reference, and each tag
        /// appears at most once.
        /// </summary>
        public List<MapObjectTag> GetTags(IMapObjectIdentifier mapObject)
        {
            if (_tagCache.Count > 0)
            {
                _tagCache.Clear();
            }
            foreach (var tag in Tags)
            {
                foreach (var tagged in tag.ReferencedTaggedMapObjects)
                {
                    if (mapObject == tagged)
                    {
                        _tagCache.Add(tag);
                        break;
                    }
                }
            }
            return _tagCache;
        }

        public bool IsTagged(MapObject mapObject)
        {
            // True when at least one tag holds this object.
            return !GetTags(mapObject).IsNullOrEmpty();
        }

        /// <summary>
        /// Checks only the given subset of tags; the visibility predicate uses it.
        /// </summary>
        private bool IsTagged(IEnumerable<MapObjectTag> tags, MapObject mapObject)
        {
            foreach (var tag in tags)
            {
                if (tag.IsTagged(mapObject))
                {
                    return true;
                }
            }

            return false;
        }

        public void TryTaggedHoveredMapObject()
        {
            var mapObject = InputHandler.TopHoveredMapObject;
            if (mapObject != null)
            {
                ToggleTagged(mapObject);
            }
        }

        private void UpdateAllTagsReferences()
        {
            OnTagsUpdate?.Invoke();
        }

        public void SetTagVisibility(TagVisibilityControlType type)
        {
            // An unchanged mode returns early, skipping a pass over every loaded object.
            if(VisibilityType.Value == type) return;
            VisibilityType.Value = type;
            RefreshTagVisibility();
        }

        public void RefreshTagVisibility()
        {
            foreach (var mapObject in Singleton<ContentManager>.Instance.AllLoadedMapObjects)
            {
                UpdateTagVisibility(mapObject.Reference);
            }
        }

        public void UpdateTagVisibility(IMapObjectIdentifier mapObject)
        {
            // An unresolved identifier has no object to update.
            if(mapObject.Reference == null) return;
            mapObject.Reference.SetActiveByTags(() =>
            {
                switch (VisibilityType.Value)
                {
                    // None clears the override, and the predicate returns false.
                    case TagVisibilityControlType.None:
                        SetMapObjectOverrideState(mapObject.Reference, MapObject.OverrideStateType.None);
                        return false;
                    
                    case TagVisibilityControlType.ExclusivelyVisible:
                        // Active only when a tag in exclusive mode holds the object. For example,
                        // an object tagged only by a Hidden-mode tag gets false.
                        bool exclusiveIsActive = IsTagged(Tags.Where(t => t.VisibilityControlType == VisibilityType.Value), mapObject.Reference);
                        SetMapObjectOverrideState(mapObject.Reference, MapObject.OverrideStateType.Secondary);
                        return exclusiveIsActive;

                    case TagVisibilityControlType.Hidden:
                        // Active unless a Hidden-mode tag holds the object, in which case it also
                        // gets the Hidden override.
                        bool hiddenIsActive =
                            !IsTagged(Tags.Where(t => t.VisibilityControlType == VisibilityType.Value), mapObject.Reference);

                        SetMapObjectOverrideState(mapObject.Reference, hiddenIsActive ? MapObject.OverrideStateType.None : MapObject.OverrideStateType.Hidden);
                        return hiddenIsActive;
                        
                    default:
                        // Reached only for an enum value that no case above handles.
                        throw new ArgumentOutOfRangeException(nameof(VisibilityType), VisibilityType, null);
                }
            });
        }

        private static void SetMapObjectOverrideState(MapObject mapObject, MapObject.OverrideStateType setOverride)
        {
            // A Custom override is left untouched here.
            if (mapObject.GetOverrideState != MapObject.OverrideStateType.Custom)
            {
                mapObject.RefreshOverrideState(setOverride);
            }
        }
        
        
    }
}
