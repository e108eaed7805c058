/*
 * Holds a presentation's slides in a rearrangeable list, keeps its name and thumbnail in
 * watchables, and passes slide edits on through OnAnyChange. New builds a fresh presentation with
 * a new id, the current audit info, a default name and no slides, while Load rebuilds one from
 * stored values. UnLoad drops all change handlers and then unloads each slide.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.AuditInfo;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Dorvorio.Pres.Presentations
{
    public partial class Presentation : IContentModel, IPermissionObject
    {
        /// <summary>
        /// Readonly field, but SlideCount still treats a null collection as zero slides.
        /// </summary>
        [Title("State")] [ShowInInspector] public readonly RearrangableList<Slide> SlideCollection;

        private string _file;

        public string ContentType => ContentTypeConstants.Presentation;
        public Guid ContentId { get; }
        public PermissionLoader PermissionLoader { get; }
        public AuditInfo AuditInfo { get; }

        #region Watchables

        public readonly Watchable<string> WatchableName;
        public readonly Watchable<Texture2D> WatchableThumbnail;

        public string Name
        {
            // Returns the watchable itself, which is converted implicitly to its current value;
            // the setter goes through Value so watchers are notified.
            get => WatchableName;
            set => WatchableName.Value = value;
        }

        public Texture2D Thumbnail
        {
            get => WatchableThumbnail;
            set => WatchableThumbnail.Value = value;
        }

        #endregion

        public IEnumerable<Slide> Slides => SlideCollection;

        public int SlideCount => SlideCollection?.Count ?? 0;

        /// <summary>
        /// Starts with an empty slide array rather than null, so Slides can be enumerated at once.
        /// </summary>
        private Presentation() : this(Guid.NewGuid(), AuditInfoUtils.GetCurrent(), "New presentation", new Slide[0])
        {
        }

        /// <summary>
        /// A property that builds a new object on every read, so two reads give two presentations
        /// with different ids.
        /// </summary>
        public static Presentation New => new Presentation();

        public static Presentation Load(Guid id, AuditInfo auditInfo, string name, Slide[] slides)
        {
            return new Presentation(id, auditInfo, name, slides);
        }

        #region Hooks

        public Action OnAnyChange;

        /// <summary>
        /// Setting the handlers to null removes every subscriber, not just this object's, so later
        /// name or thumbnail edits notify nobody; each slide then releases its background image.
        /// </summary>
        public void UnLoad()
        {
            WatchableName.OnChanged = null;
            WatchableName.OnValueChanged = null;
            WatchableThumbnail.OnChanged = null;
            WatchableThumbnail.OnValueChanged = null;
            OnAnyChange = null;
            foreach (var slide in Slides)
            {
                slide.UnLoad();
            }
        }
        
        /// <summary>
        /// Routes a slide's OnChanged into OnAnyChange; pair it with UnInit when a slide leaves, or
        /// that slide keeps raising this presentation's change event.
        /// </summary>
        private void Init(Slide s)
        {
            s.OnChanged += OnChange;
        }
        
        private void UnInit(Slide s)
        {
            s.OnChanged -= OnChange;

        }

        /// <summary>
        /// The null-conditional call makes a change with no listeners harmless.
        /// </summary>
        private void OnChange()
        {
            OnAnyChange?.Invoke();
        }
        #endregion
    }
}
