using System;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using UnityEngine;

namespace Dorvorio.Pres.Presentations
{
    public partial class Presentation
    {
        /// <summary>
        /// A presentation with the given id, audit info, name and slides. Every slide (and any
        /// later added one) reports its changes through OnAnyChange, as do name, thumbnail and the
        /// slide order.
        /// </summary>
        private Presentation(Guid id, AuditInfo auditInfo, string name, Slide[] slides)
        {
            ContentId = id;
            AuditInfo = auditInfo;
            WatchableName = new Watchable<string>(name);
            WatchableThumbnail = new Watchable<Texture2D>();
            PermissionLoader = new PermissionLoader(id, name);

            SlideCollection = new RearrangableList<Slide>(slides ?? new Slide[0]);
            foreach (var slide in SlideCollection)
            {
                Init(slide);
            }

            SlideCollection.OnAdded += Init;
            SlideCollection.OnRemoved += UnInit;
            SlideCollection.OnAnyChange += OnChange;
            WatchableName.OnValueChanged += OnChange;
            WatchableThumbnail.OnValueChanged += OnChange;
        }
    }
}
