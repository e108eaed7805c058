/*
 * Holds one user tag: its display properties plus the map objects it marks. Membership is kept in
 * two places. ReferencedTaggedMapObjects is a watchable list whose add and remove callbacks mirror
 * changes into _taggedMapObjects. That plain list also holds identifiers that are not yet resolved
 * to loaded objects. Each real membership change asks TagsManager to recompute the object's
 * visibility and raises OnChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Startup;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace Dorvorio.Pres.MapObjects.Tags
{
    public class MapObjectTag
    {
        /// <summary>
        /// Resolved tagged objects. Adding or removing here triggers OnAdded and OnRemoved.
        /// </summary>
        public readonly WatchableList<IMapObjectIdentifier> ReferencedTaggedMapObjects;
        /// <summary>
        /// Full membership, including identifiers whose object has not loaded yet. The copy
        /// constructor passes this list on.
        /// </summary>
        private readonly List<IMapObjectIdentifier> _taggedMapObjects = new List<IMapObjectIdentifier>();

        public Action OnChanged;
        public Guid Id { get; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public Color Color { get; private set; }
        public int IconId { get; private set; }
        public IEnumerable<IMapObjectIdentifier> TaggedMapObjects => _taggedMapObjects;

        private bool _isInitialized;

        private void OnAdded(IMapObjectIdentifier mapObject)
        {
            // Adds made in the constructor arrive before _isInitialized is set and are skipped,
            // because the constructor fills this list itself afterwards.
            if (!_isInitialized) return;
            // Skips duplicates, for example an identifier that is already listed when its object
            // later finishes loading.
            if (_taggedMapObjects.Contains(mapObject)) return;

            _taggedMapObjects.Add(mapObject);
            TaggedChange(mapObject);
        }

        private void OnRemoved(IMapObjectIdentifier mapObject)
        {
            if(!_isInitialized) return;
            // Only an actual removal counts as a change.
            if (!_taggedMapObjects.Remove(mapObject)) return;
            TaggedChange(mapObject);
        }

        private void TaggedChange(IMapObjectIdentifier mapObject)
        {
            TagsManager.Instance.UpdateTagVisibility(mapObject);
            OnChanged?.Invoke();
        }

        public TagVisibilityControlType VisibilityControlType { get; set; }

        /// <summary>
        /// Copies the properties and full membership, but not VisibilityControlType or the
        /// OnChanged listeners.
        /// </summary>
        public MapObjectTag(MapObjectTag source) : this(source.Id, source.Name, source.Description, source.Color, source.IconId, source.TaggedMapObjects)
        {
        }

        public MapObjectTag(Guid id, string name, string description, Color color, int iconId) : this(id, name, description,
            color, iconId, Array.Empty<IMapObjectIdentifier>())
        {
            
        }

        public MapObjectTag(Guid id, string name, string description, Color color, int iconId,
            IEnumerable<IMapObjectIdentifier> mapObjectIdentifiers)
        {
            Id = id;
            Name = name;
            Description = description;
            Color = color;
            IconId = iconId;

            ReferencedTaggedMapObjects = new WatchableList<IMapObjectIdentifier>(OnAdded, OnRemoved);
            var array = mapObjectIdentifiers as IMapObjectIdentifier[] ?? mapObjectIdentifiers.ToArray();

            foreach (var o in array)
            {
                if (o.Reference != null)
                {
                    // A resolved identifier goes straight into the watched list as its MapObject.
                    ReferencedTaggedMapObjects.Add(o.Reference);
                }
                else
                {
                    ((MapObjectIdentifier)o).OnReferenceAdded += AddNewlyLoadedMapObject;
                }
            }

            // Clearing and refilling makes _taggedMapObjects hold exactly the given identifiers,
            // resolved or not.
            _taggedMapObjects.Clear();
            _taggedMapObjects.AddRange(array);

            _isInitialized = true;
        }

        public bool IsTagged(MapObject mapObject)
        {
            foreach (var tagged in ReferencedTaggedMapObjects)
            {
                // Matches with == against resolved members only, so an unresolved identifier is
                // never reported as tagged.
                if (mapObject == tagged)
                {
                    return true;
                }
            }

            return false;
        }

        public Sprite GetSpriteFromId()
        {
            // IconId must be a key in TagsManager.Icons, or the dictionary lookup throws.
            return TagsManager.Instance.Icons[IconId];
        }

        private void AddNewlyLoadedMapObject(MapObject mapObject)
        {
            ReferencedTaggedMapObjects.Add(mapObject);
        }

        public void EditTag(TagProperties newProperties)
        {
            Name = newProperties.Name;
            Description = newProperties.Description;
            IconId = newProperties.IconIndex;
            Color = newProperties.Color;
            // For a registered tag, TagsManager turns this into OnTagsUpdate, which schedules a
            // save.
            OnChanged?.Invoke();
        }
    }
}
