/*
 * Holds the older serialized presentation shape and turns it into a Presentation through
 * Presentation.Load. Each old slide is converted with this presentation's Id, which the slide
 * conversion uses when uploading a legacy image; a null Slides array is passed on as null.
 */
using System;
using System.Linq;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.Presentations;
using Dorvorio.IO.Serialization;
using Dorvorio.Models.Media;
using Dorvorio.Shared.Models.API.Content;
using UnityEngine;

namespace Dorvorio.Models.Presentations.Old
{
    [System.Serializable]
    public class PresentationJsonOld
    {
        public Guid Id;
        public string Name;
        public SlideJsonOld[] Slides;
        public AuditInfoDto AuditInfo;

        public Presentation ToPresentationNew()
        {
            return Presentation.Load(
                this.Id,
                this.AuditInfo.ToNiceObject(),
                this.Name,
                this.Slides?.Select(s => s.ToSlideNew(this.Id)).ToArray()
            );
        }
    }
}
