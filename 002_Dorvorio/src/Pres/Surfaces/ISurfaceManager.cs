/*
 * Declares the surface operations the presentation layer relies on: keeping the loaded surfaces
 * and their raw bytes keyed by content id, uploading a new surface with a completion callback, and
 * fetching raw data and contours from the cloud with results delivered through callbacks. It also
 * covers building images and zip archives from raw bytes, and reading or replacing the current
 * display settings.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Dorvorio;
using Dorvorio.Shared.Models.Surfaces;
using Dorvorio.Surfaces;

namespace Dorvorio.Pres.Surfaces
{
    /// <summary>
    /// Surfaces: loading, uploading, contours and their display settings.
    /// </summary>
    public interface ISurfaceManager
    {
        List<ISurface> _surfaces { get; set; }
        Dictionary<Guid, byte[]> SurfaceRawData { get; set; }
        /// <summary>
        /// This is a settable delegate property, so assigning to it replaces every earlier handler
        /// instead of adding one.
        /// </summary>
        Action<Guid[]> OnSurfaceUpdated { get; set; }
        void AddSurface(ISurface newSurface2D, SurfaceManager.OnSaveToCloudFinishedDelegate callback);
        byte[] CreateZipFromByteArray(byte[] data, string entryName);
        SurfaceSettingsPresentation GetCurrentSurfaceSetting();
        /// <summary>
        /// The nullable return type lets the lookup report that no surface has the given content
        /// id.
        /// </summary>
        SurfaceObject2D? GetSurface(Guid surfaceContentId);
        void GetSurfaceRawFromCloud(Guid id, Action<HTTPRequest, HTTPResponse> onLoaded);
        void GetSurfaceContoursFromCloud(SurfaceClient surfaceClient, int interval, Action<SurfaceContours> onLoaded);
        void GetSurfaceMetaImageFile(Guid surfaceContentId, byte[] rawXyzFileByte, string fileName, int utmZone, bool isSouthernHemisphere, string datum, SurfaceManager.OnGettingOriginalImgFinishedDelegate callback);
        SurfaceCloudServices LoadZmapPlusSurface(string surfacePath, Guid contentId);
        byte[] RemoveMetadataFromXyzFile(string filePath);
        void SetSurfaceSettings(SurfaceSettingsPresentation settings);
    }
}
