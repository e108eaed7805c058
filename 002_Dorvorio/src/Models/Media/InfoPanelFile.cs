using System;
using Dorvorio.Core.PermissionHandling;

namespace Dorvorio.Models.Media
{
    /// <summary>
    /// A file attachment row of the info panel, read from its document reference.
    /// </summary>
    public class InfoPanelFile : IInfoPanelFile
    {
        private readonly DocumentReferenceFull _document;

        public InfoPanelFile(DocumentReferenceFull document)
        {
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
