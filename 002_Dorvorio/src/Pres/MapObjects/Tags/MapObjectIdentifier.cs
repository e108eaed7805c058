/*
 * Identifies a map object by name, content id, content type and data type, and resolves the live
 * MapObject through the ContentManager. Identifiers built from strings or raw fields wait for
 * scene initialization and try a lookup. If that lookup fails, they subscribe to changes in the
 * loaded map object set so the lookup is retried. Once an identifier is resolved, its one-shot
 * OnReferenceAdded listeners run and the object's removal flag is watched so the reference can be
 * dropped again. Equality and hashing go by content id, content type and data type, while ordering
 * goes by name.
 */
using System;
using System.Collections.Generic;

using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;

using UnityEngine;


using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Content;
using Sirenix.Utilities;

namespace Dorvorio.Pres.MapObjects.Tags
{
    public class MapObjectIdentifier : IMapObjectIdentifier, IContentReference, IComparer<IMapObjectIdentifier>,
        IComparable<IMapObjectIdentifier>, IEquatable<IMapObjectIdentifier>, IDisposable
    {
        public Action<MapObject> OnReferenceAdded;
        public Action OnReferenceRemoved;

        public string NameRef { get; }
        public Sprite Sprite
        {
            get
            {
                
                // Without a resolved object, the sprite falls back to the one for the data type.
                return Reference?.Sprite ?? DataType.Sprite();
            }
        }
        public Guid ContentId { get; }
        public string ContentType { get; }
        public DataType DataType { get; }
        public string ReferenceContentType => ContentType;
        public Guid ReferenceContentId => ContentId;
        public string ReferenceDataType => DataType.ToString();
        DataType IContentReference.ReferenceDataType => DataType;
        public string ReferenceContentName => NameRef;
        
        public MapObject Reference { get; private set; }
        public bool HasReference => Reference != null;

        /// <summary>
        /// Starts out already resolved, so no lookup or subscription is set up.
        /// </summary>
        public MapObjectIdentifier(MapObject mapObject) 
        {
            NameRef = mapObject.NameRef;
            ContentId = mapObject.ContentId;
            ContentType = mapObject.ContentType;
            DataType = mapObject.DataType;
            Reference = mapObject;
        }

        // Deserialization
        public MapObjectIdentifier(string[] parameters)
        {
            if (parameters != null)
            {
                // Two fields carry only a name and a data type, which leaves ContentId empty so
                // lookup can only go by name. Longer arrays are read as name, id, content type and
                // data type.
                if (parameters.Length == 2)
                {
                    NameRef = parameters[0];
                    DataType = parameters[1].GetDataType();
                } else if (parameters.Length > 2)
                {
                    NameRef = parameters[0];
                    ContentId = Guid.Parse(parameters[1]);
                    ContentType = parameters[2];
                    DataType = parameters[3].GetDataType();
                }
            
            
                // Lookup needs the ContentManager, so it is deferred until scene initialization
                // has run.
                SceneInitBase.CallOnInitialized(() =>
                {
                    TryRefreshReference();
                    if (!HasReference)
                    {
                        Singleton<ContentManager>.Instance.AllLoadedMapObjects.OnValueChanged += RefreshReference;
                    }
                });
            }
        }

        public MapObjectIdentifier(string name, Guid contentId, string contentType, DataType dataType)
        {
            NameRef = name;
            ContentId = contentId;
            ContentType = contentType;
            DataType = dataType;

            SceneInitBase.CallOnInitialized(() =>
            {
                TryRefreshReference();
                if (!HasReference)
                {
                    Singleton<ContentManager>.Instance.AllLoadedMapObjects.OnValueChanged += RefreshReference;
                }
            });
        }

        private void RefreshReference()
        {
            TryRefreshReference();
        }

        public bool TryRefreshReference()
        {
            // An already resolved reference returns at once, so repeated change notifications cost
            // little.
            if(Reference != null) return true;
            
            if (Singleton<ContentManager>.Instance.TryGetDataTypeContent(DataType, out var dataTypeContent))
            {
                if(ContentId != Guid.Empty) Reference = dataTypeContent.FindById(ContentId);
                // Name lookup is a fallback only for Point data. For example, an identifier with
                // an empty ContentId and DataType.Line stays unresolved.
                if (!HasReference && !NameRef.IsNullOrWhitespace() && DataType == DataType.Point) Reference = dataTypeContent.FindByName(NameRef);

                // A match that is already flagged as removed is treated as not found.
                if (Reference != null && Reference.IsRemoved)
                {
                    Debug.Log($"Removed reference: {NameRef}");
                    Reference = null;
                }
            }
            if (HasReference)
            {
                Singleton<ContentManager>.Instance.OnLoadedDataSourcesUpdated -= RefreshReference;
                OnReferenceAdded?.Invoke(Reference);
                // Listeners are cleared after the call, so each one fires at most once per
                // resolution.
                OnReferenceAdded = null;

                // If the referenced object is removed later, ReferenceRemoved clears Reference.
                Reference.IsRemoved.OnTrue += ReferenceRemoved;
            }
            return HasReference;
        }

        /// <summary>
        /// Runs the action at once if the identifier is resolved. Otherwise the action is queued on
        /// OnReferenceAdded for the next successful TryRefreshReference.
        /// </summary>
        public void CallOnReferenceAdded(Action<MapObject> callAction)
        {
            if (HasReference)
            {
                callAction?.Invoke(Reference);
                return;
            }

            OnReferenceAdded += m =>
            {
                callAction?.Invoke(m);
            };
        }

        private void ReferenceRemoved()
        {
            // Unsubscribes before clearing Reference, because the handler is reached through that
            // object.
            Reference.IsRemoved.OnTrue -= ReferenceRemoved;
            Reference = null;

            OnReferenceRemoved?.Invoke();
        }

        public ContentIdentifier GetContentIdentifier()
        {
            return new ContentIdentifier(NameRef, NameRef, ContentType, DataType, ContentId);
        }
        public void Dispose()
        {
            // The manager may already be gone at teardown, in which case there is nothing to
            // detach from.
            if (Singleton<ContentManager>.Instance != null)
            {
                Singleton<ContentManager>.Instance.AllLoadedMapObjects.OnValueChanged -= RefreshReference;

            }
        }

        public bool Equals(IMapObjectIdentifier other)
        {
            // NameRef is ignored. Two identifiers with the same name but different ids differ, and
            // two name-only identifiers with empty ids and the same data type are equal.
            return ContentId == other?.ContentId && ContentType == other.ContentType && DataType == other.DataType;
        }

        public int Compare(IMapObjectIdentifier x, IMapObjectIdentifier y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (ReferenceEquals(null, y)) return 1;
            if (ReferenceEquals(null, x)) return -1;
            // Nulls sort before non-null values. A result of 0 here does not imply Equals, which
            // compares ids rather than names.
            return MapObject.CompareNames(x.NameRef, y.NameRef);
        }

        public int CompareTo(IMapObjectIdentifier other)
        {
            return Compare(this, other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of another IMapObjectIdentifier
            // type is never equal through this overload.
            if (obj.GetType() != GetType()) return false;
            return Equals((IMapObjectIdentifier) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines only fields that Equals also compares, so equal identifiers hash alike.
                // The multiply may overflow, which unchecked permits.
                return (ContentId.GetHashCode() * 397) ^ (int) DataType;
            }
        }
    }
} 
