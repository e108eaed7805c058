/*
 * Converts a Presentation to and from its JSON record, and parses presentations whose slides may
 * be stored in either the current or the older slide shape. ToNiceObject drops null slide entries
 * before calling Presentation.Load. PresentationDtoDebug keeps each slide as a raw object and
 * turns it back into JSON text. It tries SlideJson first and SlideJsonOld second, converting old
 * slides through a Slide into the current record.
 */
using System;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.IO.Serialization;
using Dorvorio.IO.ValueStorage;
using Dorvorio.Models.Media;
using Dorvorio.Models.Presentations.Old;
using Dorvorio.Pres.Presentations;
using Dorvorio.Shared.Models.API.Content;
using Newtonsoft.Json;
using Sirenix.Utilities;

namespace Dorvorio.Models.Presentations
{
    public class PresentationJson : ISerializable<Presentation>
    {
        public Guid ContentId;
        public string Name;
        public SlideJson[] Slides;

        public AuditInfoDto AuditInfo;

        /// <summary>
        /// Marked JsonIgnore so it is never written or read as JSON; the constructors here leave it
        /// unset.
        /// </summary>
        [JsonIgnore] public IValueStorage Storage;

        public PresentationJson() { }

        public PresentationJson(Presentation presentation)
        {
            ContentId = presentation.ContentId;
            Name = presentation.Name;
            Slides = presentation.Slides.Select(x => new SlideJson(x)).ToArray();
            AuditInfo = new AuditInfoDto(presentation.AuditInfo);
        }

        public Presentation ToNiceObject()
        {
            var contentId = ContentId;
            var auditInfo = AuditInfo?.ToNiceObject();
            var name = Name;
            // Null entries are skipped, so slides that Parse could not read vanish. For example,
            // three entries with the middle one null load as two slides.
            var slides = Slides?.Where(s => s != null).Select(s => s.ToNiceObject()).ToArray();
            return Presentation.Load(contentId, auditInfo, name, slides);
        }

        /// <summary>
        /// Reads the debug DTO first so that Parse can handle each slide on its own.
        /// </summary>
        public static PresentationJson ParseDebug(string json)
        {
            var jsonDto = JsonConvert.DeserializeObject<PresentationDtoDebug>(json);
            return jsonDto.Parse();
        }
    }

    public class PresentationDtoDebug
    {
        public Guid ContentId;
        public string Name;
        /// <summary>
        /// Kept as plain objects so Newtonsoft leaves each slide as a JSON token whose ToString
        /// gives the slide's JSON text.
        /// </summary>
        public object[] Slides;
        public AuditInfoDto AuditInfo;

        public PresentationJson Parse()
        {
            // Slides must not be null here, as its Length is read directly.
            var parsedSlides = new SlideJson[Slides.Length];
            for (var i = 0; i < Slides.Length; i++)
            {
                var s = Slides[i].ToString();

                try
                {
                    // Newtonsoft ignores unmatched members by default, so the older shape is only
                    // tried when this call throws.
                    var slide = JsonConvert.DeserializeObject<SlideJson>(s);
                    parsedSlides[i] = slide;
                    continue;
                }
                catch (Exception e1)
                {
                    try
                    {
                        // The fallback goes through ToSlideNew with this ContentId, which may
                        // upload an embedded legacy image, and then back into a SlideJson.
                        var oldSlide = JsonConvert.DeserializeObject<Old.SlideJsonOld>(s);
                        var slide = new SlideJson(oldSlide.ToSlideNew(ContentId));
                        parsedSlides[i] = slide;
                    }
                    catch (Exception e2)
                    {
                        // A slide that fails both shapes is logged with its index and text and
                        // left null in the array.
                        Debug.LogError($"Failed parsing slide {i} ({Slides.Length} total): {s}\n{e2}");
                        continue;
                    }
                }
            }

            return new PresentationJson
            {
                ContentId = this.ContentId,
                Name = this.Name,
                Slides = parsedSlides,
                AuditInfo = AuditInfo
            };
        }
    }
}
