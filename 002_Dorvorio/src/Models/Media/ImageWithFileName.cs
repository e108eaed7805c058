using System;
using Dorvorio.Core.PermissionHandling;
using UnityEngine;

namespace Dorvorio.Models.Media
{
    /// <summary>
    /// An image attachment: its sprite (null while it is loaded elsewhere) and its document
    /// reference.
    /// </summary>
    public class ImageWithFileName : IInfoPanelFile
    {
        private readonly DocumentReferenceFull _document;

        /// <summary>The image, or null when a loader supplies it.</summary>
        public Sprite Image { get; }

        public ImageWithFileName(Sprite image, DocumentReferenceFull document)
        {
            Image = image;
            _document = document;
        }

        public Guid ContentId => _document.ContentId;
        public string FileName => _document.Name;
        public string Source => _document.Source;
        public string Url => _document.Url;
        public string Extension => _document.Extension;
        public string Tag => _document.Tag;
        public PermissionLoader PermissionLoader => _document.PermissionLoader;
    }
}
