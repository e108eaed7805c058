/*
 * Keeps the application's surfaces in memory and drives their round trips to the cloud: surface
 * records, raw data, rendered images, hillshade and contours. A new surface first gets its
 * original image and metadata from GetSurfaceMetaImageFile or LoadZmapPlusSurface, which store
 * them in SurfaceCloudServices. AddSurface or UpdateSurface then call SaveSurfaceToCloud, which
 * turns that entry into heightmap and hillshade textures cached in SurfaceTexturesFromCloud,
 * writes the surface record and uploads the zipped raw data held in SurfaceRawData. Surfaces read
 * back from the cloud are parsed into _surfaces and, with their textures, wrapped in a
 * SurfaceObject2D kept in SurfaceObjectCollection, which the popup settings, visibility and
 * deletion paths use. Every web call goes through the session's web client and answers through a
 * callback, so results arrive later and most failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BestHTTP;
using EGIS.ShapeFileLib;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.IO.utils;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.API.UserContent;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.ViewModes;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Surfaces;
using Dorvorio.Startup;
using Dorvorio.Surfaces;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Dorvorio.Core.Search;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace Dorvorio.Pres.Surfaces
{
    /// <summary>
    /// SurfaceManager class handles all operations about surfaces.
    /// </summary>
    public class SurfaceManager : ISurfaceManager
    {
        /// <summary>
        /// Reader used both for surfaces loaded from local files and for surface records returned
        /// by the cloud as JSON text; the constructor sets it to the JSON implementation.
        /// </summary>
        private readonly ISurfaceIo _ioSurface2D;
        /// <summary>
        /// Resend limit for a failed surface record save. With the counter logic in
        /// SaveHttpRequest, a request that keeps failing is resent while its stored count is 0
        /// through 5, six resends after the first attempt, before the caller is told it failed.
        /// </summary>
        private const int MaxRetries = 5;
        /// <summary>
        /// Retry counters keyed by the HTTPRequest object itself; a retry resends the same request
        /// instance, so the same key is found again on each later failure of that save.
        /// </summary>
        private readonly Dictionary<HTTPRequest, int> _retryRequests = new Dictionary<HTTPRequest, int>();

        /// <summary>
        /// _surfaces list of surfaces.
        /// </summary>
        public List<ISurface> _surfaces { get; set; }

        /// <summary>
        /// Cache of heightmap, hillshade, original image and metadata per ContentId, filled by
        /// GetSurfaceTextureFromCloud and by the metadata download in the single-surface
        /// GetSurfaceRawFromCloud, and read for SurfaceClient textures, hillshade and contours.
        /// Writers update the fields of an existing entry rather than adding a second one for the
        /// same ContentId.
        /// </summary>
        private List<SurfaceMetaTextureFromCloud> SurfaceTexturesFromCloud { get; }
        /// <summary>
        /// Original images and metadata produced by GetSurfaceMetaImageFile and
        /// LoadZmapPlusSurface. GetSurfaceTextureFromCloud looks here by ContentId, so a surface
        /// needs an entry before it can be saved; if several entries share an id, the first one
        /// added is used.
        /// </summary>
        private List<SurfaceCloudServices> SurfaceCloudServices { get; }
        /// <summary>
        /// Loader entries keyed by ContentId. AddToSurfaceLoader keeps the first entry for an id,
        /// GetSurface and the settings methods read them, and ClearMapObject removes them.
        /// </summary>
        private Dictionary<Guid, SurfaceObject2D> SurfaceObjectCollection { get; }

        /// <summary>
        /// Raw surface data by content id, uploaded when a surface is saved to the cloud.
        /// </summary>
        public Dictionary<Guid, byte[]> SurfaceRawData { get; set; }

        /// <summary>
        /// OnSurfaceUpdated for sending a message to subscribers that surface is updated.
        /// </summary>
        public Action<Guid[]> OnSurfaceUpdated { get; set; }

        /// <summary>
        /// SurfaceManager constructor for initializing the lists of surfaces.
        /// </summary>
        public SurfaceManager()
        {
            // Every collection starts empty; nothing is loaded until one of the load or save
            // methods runs.
            _ioSurface2D = new SurfaceIoJson();
            _surfaces = new List<ISurface>();
            SurfaceTexturesFromCloud = new List<SurfaceMetaTextureFromCloud>();
            SurfaceCloudServices = new List<SurfaceCloudServices>();
            SurfaceObjectCollection = new Dictionary<Guid, SurfaceObject2D>();
            SurfaceRawData = new Dictionary<Guid, byte[]>();
        }

        /// <summary>
        /// Loads a surface from a file and handles exceptions that occur during the operation.
        /// </summary>
        /// <param name="source">The path or name of the source file to load.</param>
        /// <exception cref="Exception">Rethrows any exceptions caught during the loading process.</exception>
        public void LoadSurfaceFromFile(string source)
        {
            // The surface is added only when loading succeeds; any exception is logged and
            // rethrown unchanged, so callers still have to handle it themselves.
            try
            {
                var surface = _ioSurface2D.LoadFromFile(source);
                _surfaces.Add(surface);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }

        /// <summary>
        /// Saves the surface to the cloud and, when that succeeds, adds it to the surface manager.
        /// </summary>
        /// <param name="newSurface2D"></param>
        public void AddSurface(ISurface newSurface2D, OnSaveToCloudFinishedDelegate callback)
        {
            // The list and loader are changed only inside this callback, after the cloud save has
            // answered, so a surface that fails to save is never added. The caller's callback
            // receives the GeoJSON feature built for the save in every outcome.
            SaveSurfaceToCloud(newSurface2D, (feature, success) =>
            {
                if (success)
                {
                    // By this point the save has run GetSurfaceTextureFromCloud, which caches
                    // heightmap and hillshade under this ContentId, so the lookup normally finds
                    // them; without a match the client is built with no textures.
                    var meta = SurfaceTexturesFromCloud.FirstOrDefault(item =>
                        item.ContentId.Equals(newSurface2D.ContentId));

                    if (newSurface2D != null)
                    {
                        var surface = new SurfaceClient(newSurface2D);

                        if (meta != null)
                        {
                            surface.SetHeightmapTexture(meta.GetHeightMapTexture());
                            surface.SetHillshadeTexture(meta.GetHillShadeTexture());
                        }

                        // Registration with the loader happens before the list add; if an entry
                        // for this ContentId already exists, the loader keeps the old one.
                        AddToSurfaceLoader(surface);
                        _surfaces.Add(surface);

                        callback?.Invoke(feature, true);
                    }
                    else
                    {
                        Debug.LogError("Surface MapObject not found");
                        callback?.Invoke(feature, false);
                    }
                }
                else
                {
                    Debug.LogError("Failed to save surface to cloud");
                    callback?.Invoke(feature, false);
                }
            });
        }

        /// <summary>
        /// Update the surface of the surface layer with a new surface2d
        /// </summary>
        /// <param name="idToReplace">ContentId of the surface to be replaced with</param>
        /// <param name="newSurface2D">The new surface to be updated</param>
        public void UpdateSurface(Guid idToReplace, ISurface newSurface2D, OnSaveToCloudFinishedDelegate callback)
        {
            // Replacing in place keeps the surface's position in the list; only when no listed
            // surface has idToReplace is the new one appended at the end.
            var oldSurface = _surfaces.FirstOrDefault(x => x.ContentId.Equals(idToReplace));
            if (oldSurface != null)
            {
                int index = _surfaces.IndexOf(oldSurface);
                // No OnSurfaceUpdated event is raised for an in-place replacement, only for the
                // append branch below.
                _surfaces[index] = newSurface2D;
            }
            else
            {
                _surfaces.Add(newSurface2D);
                if (newSurface2D != null)
                    OnSurfaceUpdated?.Invoke(new Guid[] { newSurface2D.ContentId });
            }

            // The list has already been changed when the save starts, and a failed save does not
            // restore the previous surface; the outcome only reaches the caller's callback.
            SaveSurfaceToCloud(newSurface2D, callback);
        }

        /// <summary>
        /// Add a surface instance to the surface loader.
        /// </summary>
        /// <param name="surface">Surface to be added.</param>
        private void AddToSurfaceLoader(SurfaceClient surface)
        {
            // A new SurfaceObject2D is created and initialised even when the id is already
            // registered; in that case it is dropped and the existing entry stays.
            var surfaceManager = new SurfaceObject2D();
            surfaceManager.Init(surface);

            if (!SurfaceObjectCollection.ContainsKey(surface.ContentId))
            {

                SurfaceObjectCollection
                    .Add(surface.ContentId, surfaceManager);
            }
        }

        /// <summary>
        /// Keeps _surfaces in step with a map object's visibility, using the client surface held by
        /// its loader entry; ids with no loader entry are ignored. Showing adds the surface once
        /// and raises OnSurfaceUpdated with its id; hiding removes the first listed surface with
        /// the same ContentId.
        /// </summary>
        public void UpdateSurfacesListWithMapObject(Guid contentId, bool visible)
        {
            var surface2D = GetSurface(contentId)?.SurfaceClient;
            if (surface2D == null)
                return;

            if (visible)
            {
                //Add to SurfaceData
                if (!_surfaces.Contains(surface2D))
                {
                    _surfaces.Add(surface2D);
                    OnSurfaceUpdated?.Invoke(new Guid[] { contentId });
                }
            }
            else
            {
                //Remove from SurfaceData
                if (_surfaces.Count <= 0)
                    return;

                // The loop breaks right after Remove, so the modified list is never enumerated
                // again, which would throw.
                foreach (var surface in _surfaces)
                {
                    if (surface.ContentId.Equals(surface2D.ContentId))
                    {
                        _surfaces.Remove(surface);
                        // After a removal, subscribers get the id of the surface now first in the
                        // list, or a default Guid when the list has become empty. For example,
                        // with surfaces A, B and C listed and B hidden, the event carries A.
                        var firstSurface = new[] { new Guid() };
                        if (_surfaces.Count > 0)
                            firstSurface = new[] { _surfaces[0].ContentId };

                        OnSurfaceUpdated?.Invoke(firstSurface);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one SurfacePopupUserSettingData per registered loader entry, in the dictionary's
        /// enumeration order; SetSurfaceSettings reads the same shape back.
        /// </summary>
        public SurfaceSettingsPresentation GetCurrentSurfaceSetting()
        {
            var currentSurfaceSetting = new SurfaceSettingsPresentation();
            currentSurfaceSetting.Settings = new List<SurfacePopupUserSettingData>();
            foreach (var surface2D in SurfaceObjectCollection.Values)
                currentSurfaceSetting.Settings.Add(new SurfacePopupUserSettingData(surface2D
                    .SurfacePopupUserSettings));

            return currentSurfaceSetting;
        }

        public void SetSurfaceSettings(SurfaceSettingsPresentation settings)
        {
            if (settings.Settings == null)
                return;

            // Settings whose SurfaceContentId has no loader entry are dropped; the rest are
            // applied in list order, so an id listed twice receives both updates, the later one
            // last.
            var surfaceSettings = settings.Settings.Where(surfacePopupUserSetting=> SurfaceObjectCollection
                .ContainsKey(surfacePopupUserSetting.SurfaceContentId)).ToList();
            foreach (var surfaceSetting in surfaceSettings)
                SurfaceObjectCollection[surfaceSetting.SurfaceContentId].UpdateSurfaceSettings(surfaceSetting);
        }

        /// <summary>
        /// Callback type for GetSurfaceMetaImageFile; on failure the value passed carries the error
        /// text and an empty ContentId instead of image data.
        /// </summary>
        public delegate void OnGettingOriginalImgFinishedDelegate(SurfaceCloudServices m, bool success);

        /// <summary>
        /// GetSurfaceMetaImageFile sends the raw surface file to the cloud service, which returns the original
        /// surface image and its metadata as a zip.
        /// </summary>
        /// <param name="surfaceContentId"></param>
        /// <param name="rawXyzFileByte"></param>
        /// <param name="fileName"></param>
        /// <param name="utmZone"></param>
        /// <param name="isSouthernHemisphere"></param>
        /// <param name="callback"></param>
        public void GetSurfaceMetaImageFile(Guid surfaceContentId, byte[] rawXyzFileByte, string fileName, int utmZone,
            bool isSouthernHemisphere, string datum, OnGettingOriginalImgFinishedDelegate callback)
        {
            // Replaced on every path below, so the callback always receives a freshly built
            // object.
            SurfaceCloudServices surfacePngTiff = new SurfaceOriginalPng();
            SessionManager.Instance.WebClient.SurfaceTiffPngFromGdalZip(rawXyzFileByte, fileName, utmZone, datum, (req, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    // The service's JSON reply holds a base64 zip under "result";
                    // ExtractFilesFromZip returns the first entry of that zip as UTF-8 JSON text.
                    var base64Result = JsonConvert.DeserializeObject<Dictionary<string, string>>(res.DataAsText)["result"];

                    byte[] fileBytes = Convert.FromBase64String(base64Result);
                    var fileJson = ExtractFilesFromZip(fileBytes);
                    var fileDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(fileJson);
                   
                    // An "Error" key in the unpacked JSON means the service could not process the
                    // file; its message is passed back and nothing is stored.
                    if (fileDict!.TryGetValue("Error", out var errorValue))
                    {
                        surfacePngTiff = new SurfaceOriginalPng(errorValue.ToString(), Guid.Empty);
                        callback.Invoke(surfacePngTiff, false);
                        return;
                    }

                    // Success replies are expected to carry MetaData, OriginalPngImage and
                    // CorrectDepthValue; a missing key makes the dictionary indexer throw inside
                    // this callback.
                    var metaDataJson = fileDict!["MetaData"].ToString();
                    var metadata = JsonConvert.DeserializeObject<GdalMetaData>(metaDataJson!);

                    var originalPng = fileDict!["OriginalPngImage"].ToString();
                    var originalTiffBytes = Convert.FromBase64String(originalPng);

                    // Only this success path stores the result, tagged with the surface's
                    // ContentId so GetSurfaceTextureFromCloud can find it later when the surface
                    // is saved.
                    surfacePngTiff = new SurfaceOriginalPng(fileDict["CorrectDepthValue"].ToString(), metadata, originalPng)
                    {
                        ContentId = surfaceContentId
                    };

                    SurfaceCloudServices.Add(
                        surfacePngTiff);

                    callback.Invoke(surfacePngTiff, true);
                }
                else
                {
                    // Error text for the caller: the too-large-request page becomes a size
                    // message, other replies shorter than 300 characters are passed on as they
                    // are, and a null or longer reply gives an empty message.
                    string errorResult = "";
                    if(res != null && res.DataAsText.ToString().Equals("The page was not displayed because the request entity is too large."))
                    {
                        errorResult = "File size exceeds limits (max 100mb)";
                    }
                    else if(res != null && res.DataAsText.ToString().Length < 300)
                    {
                        errorResult = res.DataAsText.ToString();
                    }
                    surfacePngTiff = new SurfaceOriginalPng(errorResult, Guid.Empty);
                    callback.Invoke(surfacePngTiff, false);
                }
            });
        }

        /// <summary>
        /// Removes metadata lines from an .xyz file and returns its content as bytes; other files are returned unchanged.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public byte[] RemoveMetadataFromXyzFile(string filePath)
        {
            // The extension test is exact and case-sensitive, so only a lowercase ".xyz" suffix is
            // filtered; any other file, including ".XYZ", goes through the binary branch
            // unchanged.
            if (Path.GetExtension(filePath) == ".xyz")
            {
                var newFileContent = new StringBuilder();
                // Read the file line by line.  
                using (StreamReader file =
                    new StreamReader(filePath))
                {
                    string newLine;

                    while ((newLine = file.ReadLine()) != null)
                    {
                        // Lines beginning with '#' are dropped. For example the lines "# header",
                        // "1 2 3" and "4 5 6" become two lines. Kept lines are rejoined with the
                        // platform newline, so the file's own line endings are not kept.
                        if (!newLine.StartsWith("#"))
                        {
                            newFileContent.AppendLine(newLine);
                        }
                    }
                }

                // Encoding.Default depends on the runtime, so non-ASCII characters can come out
                // differently from the bytes of the source file.
                return Encoding.Default.GetBytes(newFileContent.ToString());
            }
            else
            {
                BinaryReader fileReader = new BinaryReader(
                    new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
                long length = fileReader.BaseStream.Length;
                // A byte array can hold at most int.MaxValue bytes, so larger files are refused
                // before the cast below could overflow.
                if (length > int.MaxValue)
                {
                    throw new InvalidOperationException("Stream is too large.");
                }

                byte[] fileBytes = fileReader.ReadBytes((int)length);
                fileReader.Close();

                return fileBytes;
            }
        }

        /// <summary>
        /// Requests the hillshade of a surface from the cloud and calls onLoaded with the hillshade texture.
        /// </summary>
        /// <param name="surface2D">Surface instance to load</param>
        /// <param name="onLoaded">Event to run after surface loaded</param>
        public void GetSurfaceHillShadeFromCloud(SurfaceClient surface2D, Action<Texture2D, Guid, bool> onLoaded)
        {
            // Requires a cached texture entry for the surface; without one no request is made and
            // onLoaded is never called.
            var surfaceMeta = SurfaceTexturesFromCloud.FirstOrDefault(item => item.ContentId.Equals(surface2D.ContentId));

            if (surfaceMeta != null)
            {
                Byte []decodedRawBytes= new Byte [0];
                // The original image is preferred as the hillshade source; when it was not cached,
                // the heightmap is sent instead and the fallback is logged.
                if (surfaceMeta.OriginalSurfaceImage == null)
                {
                    decodedRawBytes = Convert.FromBase64String(surfaceMeta.HeightMap);
                    Debug.LogError("GetSurfaceHillShadeEndpoint: Original surface missing in the surface meta data. Using HeightMap instead");
                }
                else
                {
                    decodedRawBytes = Convert.FromBase64String(surfaceMeta.OriginalSurfaceImage);
                }

                SessionManager.Instance.WebClient.SurfaceHillShadeFromGdalZip(decodedRawBytes, surface2D, surface2D.GeodeticDatum,
                    (req, res) =>
                    {
                        if (res.IsNonNullAndSuccess())
                        {
                            var base64Result = JsonConvert.DeserializeObject<Dictionary<string, string>>(res.DataAsText)["result"];

                            byte[] fileBytes = Convert.FromBase64String(base64Result);
                            var fileJson = ExtractFilesFromZip(fileBytes);
                            var fileDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(fileJson);

                            // The new hillshade replaces the cached one, so later
                            // GetHillShadeTexture calls on this same entry return it as well.
                            string heightMap = (fileDict!["HillShading"].ToString());
                            
                            surfaceMeta.HillShade = heightMap;
                            onLoaded?.Invoke(surfaceMeta.GetHillShadeTexture(), surface2D.ContentId, true);
                        }
                        else
                        {
                            onLoaded?.Invoke(null, surface2D.ContentId, false);
                            Debug.LogError($"Surface HillShade could not be loaded from cloud. Error: &scale={surface2D.GetHillshadeSettings().Scale}&azimuth={surface2D.GetHillshadeSettings().Azimuth}&altitude={surface2D.GetHillshadeSettings().Altitude}" + res.FormatMessage());
                        }
                    });
            }
        }

        /// <summary>
        /// Queries the cloud for the surfaces with the given content ids and loads them.
        /// </summary>
        /// <param name="contentIds"></param>
        /// <param name="onLoaded"></param>
        public void GetSurfaceRawFromCloud(List<Guid> contentIds, Action<ISurface, bool> onLoaded)
        {
            // Fetches all requested surface records in one request. Each record is parsed with the
            // JSON reader, added to _surfaces if its ContentId is new, and handed to onLoaded, so
            // onLoaded runs once per returned surface; a failed request calls it once with null
            // and false.
            SessionManager.Instance.WebClient.GetListCosmosItems(contentIds,
                (request, response) =>
                {
                    if (response != null && response.IsSuccess)
                    {
                        var cosmosItem = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(response.DataAsText);

                        if (cosmosItem != null)
                        {
                            // The model's result holds the records as a JSON array; each element
                            // is turned back into text for the reader.
                            var surface2Ds = JsonConvert.DeserializeObject<JObject[]>(cosmosItem.result!.ToString());

                            foreach (var surface2d in surface2Ds)
                            {
                                var surface = _ioSurface2D.LoadFromText(surface2d.ToString());
                                if (!_surfaces.Exists(item => item.ContentId.Equals(surface.ContentId)))
                                {
                                    _surfaces.Add(surface);
                                }
                                if (surface != null) onLoaded.Invoke(surface, true);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("GetCosmosSurface failed. " + response.FormatMessage());
                        onLoaded.Invoke(null, false);
                    }
                });
        }


        /// <summary>
        /// Single-surface load that also restores textures: after the record is parsed, its
        /// metadata file is downloaded, merged into SurfaceTexturesFromCloud, and the surface is
        /// registered with the loader by SurfaceLoadedSuccessfully. onLoaded receives the record
        /// request and response, and only after the metadata step succeeds; on any failure it is
        /// not called.
        /// </summary>
        public void GetSurfaceRawFromCloud(Guid id, Action<HTTPRequest, HTTPResponse> onLoaded)
        {
            Action<Texture2D, Texture2D, bool, Guid> loadSurfaceImage = null;
            SessionManager.Instance.WebClient.GetListCosmosItems(new List<Guid> { id },
                (request, response) =>
                {
                    // The handler is attached inside the response callback, which runs once per
                    // request, so SurfaceLoadedSuccessfully is subscribed exactly once.
                    loadSurfaceImage += SurfaceLoadedSuccessfully;

                    if (response != null && response.IsSuccess)
                    {
                        var cosmosItem = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(response.DataAsText);

                        if (cosmosItem != null)
                        {
                            var surface2Ds = JsonConvert.DeserializeObject<JObject[]>(cosmosItem.result!.ToString());

                            foreach (var surface2d in surface2Ds)
                            {
                                var surface = _ioSurface2D.LoadFromText(surface2d.ToString());

                                if (!_surfaces.Exists(item => item.ContentId.Equals(surface.ContentId)))
                                {
                                    _surfaces.Add(surface);
                                }

                                GetSurfaceMetaFileFromCloud(surface.ContentId, FileNameConstants.SurfaceMetadataFileName,
                                (surfaceMetadata, success) =>
                                {
                                    if (success)
                                    {
                                        var meta = JsonConvert.DeserializeObject<SurfaceMetaTextureFromCloud>(surfaceMetadata);
                                        // An existing cache entry keeps its object and its
                                        // original image and takes the downloaded metadata,
                                        // heightmap and hillshade; otherwise the downloaded entry
                                        // is cached as a whole.
                                        if (SurfaceTexturesFromCloud.Any(item =>
                                              item.ContentId.Equals(surface.ContentId)))
                                        {
                                            var item = SurfaceTexturesFromCloud.FirstOrDefault(item =>
                                                item.ContentId.Equals(surface.ContentId));
                                            if (item != null)
                                            {
                                                item.Metadata = meta!.Metadata;
                                                item.HeightMap = meta.HeightMap;
                                                item.HillShade = meta.HillShade;
                                            }
                                        }
                                        else
                                        {
                                            SurfaceTexturesFromCloud
                                                .Add(meta);
                                        }

                                        // Textures are built from the downloaded entry rather than
                                        // the cached object, and the surface is registered with
                                        // the loader before the caller hears back.
                                        loadSurfaceImage?.Invoke(meta.GetHeightMapTexture(), meta.GetHillShadeTexture(), true, surface.ContentId);
                                        onLoaded?.Invoke(request, response);
                                    }
                                    else
                                    {
                                        Debug.LogError("Surface Meta was not saved with error message: " + response.FormatMessage());
                                    }
                                });
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("GetCosmosSurface failed. " + response.FormatMessage());
                    }
                });
        }

        /// <summary>
        /// Downloads the surface metadata from the given url.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="onLoaded"></param>
        private void GetSurfaceMetaDataFromUrl(string url, Action<string, bool> onLoaded)
        {
            // Downloads the text at url; on failure onLoaded receives null and false.
            SessionManager.Instance.WebClient.GetContentFromUrl(url,
                (req, res) =>
                {
                    if (res != null && res.IsSuccess)
                    {
                        onLoaded?.Invoke(res.DataAsText,true);
                    }
                    else
                    {
                        Debug.LogError(res.FormatMessage());
                        onLoaded?.Invoke(null, false);
                    }
                });
        }

        /// <summary>
        /// Two steps: the web client first resolves a download url for the file stored under fileId
        /// and fileName, then GetSurfaceMetaDataFromUrl fetches its text. If resolving the url
        /// fails, the failure is only logged and onLoaded is never called.
        /// </summary>
        private void GetSurfaceMetaFileFromCloud(Guid fileId, string fileName, Action<string, bool> onLoaded)
        {
            SessionManager.Instance.WebClient.GetDownloadUrl(fileId, fileName,
                (req, res) =>
                {
                    if (res != null && res.IsSuccess)
                    {
                        var result = JsonConvert.DeserializeObject<GetResult>(res.DataAsText);
                        GetSurfaceMetaDataFromUrl(result!.result!.ToString(), onLoaded);
                    }
                    else
                    {
                        Debug.LogError(res.FormatMessage());
                    }
                });
        }

        /// <summary>
        /// Contours at the given interval, tried first from the surface's raw data on the service
        /// and, when that reply fails or has no result, generated from the cached image by
        /// GenerateContourFromPng. A surface without a cached texture entry gets no request and no
        /// callback.
        /// </summary>
        public void GetSurfaceContoursFromCloud(SurfaceClient surfaceClient, int interval, Action<SurfaceContours> onLoaded)
        {
            var surfaceMeta = SurfaceTexturesFromCloud.FirstOrDefault(item => item.ContentId.Equals(surfaceClient.ContentId));
            
            var contourShape = new SurfaceContours();

            if (surfaceMeta != null)
            {
                SessionManager.Instance.WebClient.ConvertSurfaceRawContoursZip(surfaceClient, interval, surfaceClient.GeodeticDatum,
                    (request, response) =>
                    {
                        if (response.IsNonNullAndSuccess())
                        {
                            var base64Result = JsonConvert.DeserializeObject<Dictionary<string, string>>(response.DataAsText);

                            if (base64Result["result"] != null)
                            {
                                byte[] fileBytes = Convert.FromBase64String(base64Result["result"]);
                                // The zip holds the shapefile parts keyed by extension, which
                                // ExtractShapeFileFromZip turns into contour lines in map space.
                                var fileJson = ExtractContoursFromZip(fileBytes);
                                contourShape = ExtractShapeFileFromZip(surfaceClient, fileJson);
                                Debug.Log("Surface Contours successfully loaded from cloud." + response.FormatMessage());
                                onLoaded?.Invoke(contourShape);
                            }
                            else
                            {
                                GenerateContourFromPng(surfaceClient, surfaceMeta, interval, onLoaded);
                            }
                        }
                        else
                        {
                            GenerateContourFromPng(surfaceClient, surfaceMeta, interval, onLoaded);
                        }
                    });
            }
        }

        /// <summary>
        /// Fallback contour path that sends the original image, or the heightmap when the original
        /// is missing, to the image-based contour service. onLoaded is called once, with the
        /// contours on success or with null on failure.
        /// </summary>
        private void GenerateContourFromPng(SurfaceClient surfaceClient, SurfaceMetaTextureFromCloud surfaceMeta, int interval, Action<SurfaceContours> onLoaded)
        {
            var contourShape = new SurfaceContours();

            Byte[] decodedRawBytes = new Byte[0];
            if (surfaceMeta.OriginalSurfaceImage == null)
            {
                decodedRawBytes = Convert.FromBase64String(surfaceMeta.HeightMap);
                Debug.LogError(
                    "GetSurfaceHillShadeEndpoint: Original surface missing in the surface meta data. Using HeightMap instead");
            }
            else
            {
                decodedRawBytes = Convert.FromBase64String(surfaceMeta.OriginalSurfaceImage);
            }

            SessionManager.Instance.WebClient.ConvertSurfacePngContoursZip(decodedRawBytes, surfaceClient, interval, surfaceClient.GeodeticDatum,
                (requestPng, responsePng) =>
                {
                    if (responsePng.IsNonNullAndSuccess())
                    {
                        var base64ResultPng = JsonConvert.DeserializeObject<Dictionary<string, string>>(responsePng.DataAsText)["result"];

                        byte[] fileBytesPng = Convert.FromBase64String(base64ResultPng);
                        var fileJsonPng = ExtractContoursFromZip(fileBytesPng);
                        contourShape = ExtractShapeFileFromZip(surfaceClient, fileJsonPng);
                    }
                    else
                    {
                        contourShape = null;
                        Debug.LogError(
                            $"Surface Contours could not be loaded from cloud. Error: " + responsePng.FormatMessage());
                    }

                    onLoaded?.Invoke(contourShape);
                });
        }

        /// <summary>
        /// Converts a zipped shapefile into contours. The three parts are written under fixed names
        /// to a contours folder in the persistent data path, because the shapefile reader opens its
        /// input by path; they are then read record by record and deleted. Each record becomes one
        /// Contour built from its shape points and its ELEV attribute.
        /// </summary>
        private SurfaceContours ExtractShapeFileFromZip(SurfaceClient surfaceClient, Dictionary<string, byte[]> shapeZip)
        {
            // All three parts must be in the zip; a missing extension makes the indexer throw
            // before any file is written.
            var shp = shapeZip["shp"];
            var shx = shapeZip["shx"];
            var dbf = shapeZip["dbf"];

            string localFolder = "/contours";
            Directory.CreateDirectory(Application.persistentDataPath + localFolder);
            string folder = Application.persistentDataPath + localFolder;

            string surfaceContoursPathSHP = Path.Combine(folder, "surfaceContours.shp");
            string surfaceContoursPathSHX = Path.Combine(folder, "surfaceContours.shx");
            string surfaceContoursPathDBF = Path.Combine(folder, "surfaceContours.dbf");

            File.WriteAllBytes(surfaceContoursPathSHP, shp);
            File.WriteAllBytes(surfaceContoursPathSHX, shx);
            File.WriteAllBytes(surfaceContoursPathDBF, dbf);


            var shapeFile = new ShapeFile(surfaceContoursPathSHP);
            

            SurfaceContours mesh = new SurfaceContours();
            // This converter is set up for ED50 and is used only in the ED50 case.
            LatLngUTMConverter converter = new LatLngUTMConverter("ED50");

            for (int i = 0; i < shapeFile.RecordCount; i++)
            {
                var geometriesTemp = new List<Vector3>();
                // Only the first part, pts[0], of each record is read; further parts of a
                // multi-part line are not added.
                var pts = shapeFile.GetShapeData(i);

                // A datum other than ED50 or WGS84 matches neither case, so the contour is added
                // with no points but still gets its elevation.
                switch (surfaceClient.GeodeticDatum)
                {
                    case "ED50":
                        
                        var edPoints = pts[0];

                        for (int p = 0; p < edPoints.Length; p++)
                        {
                            var utm11Point = edPoints[p];

                            // ED50 points are UTM easting and northing in the surface's zone,
                            // converted to latitude and longitude with the northern hemisphere
                            // flag "N", then projected into map space with
                            // GeoConversions.LatLonToMercatorMapbox.
                            LatLngUTMConverter.LatLng datum84Point = converter.convertUtmToLatLng(utm11Point.X, utm11Point.Y, surfaceClient.UtmZone, "N");

                            Vector3 unity84Point = GeoConversions.LatLonToMercatorMapbox(new LatLonCoordinate(datum84Point.Lat, datum84Point.Lng));

                            geometriesTemp.Add(new Vector3(unity84Point.x, unity84Point.y, unity84Point.z));
                        }
                        break;
                    case "WGS84":
                        var wgsPoints = pts[0];

                        for (int p = 0; p < wgsPoints.Length; p++)
                        {
                            var latLonPoint = wgsPoints[p];

                            // WGS84 points are already geographic, with X as longitude and Y as
                            // latitude, so the coordinate is built as (Y, X).
                            Vector3 unity84Point = GeoConversions.LatLonToMercatorMapbox(new LatLonCoordinate(latLonPoint.Y, latLonPoint.X));
                        
                            geometriesTemp.Add(new Vector3(unity84Point.x, unity84Point.y, unity84Point.z));
                        }
                        
                        break;
                }

                var elevationValues = shapeFile.GetAttributeFieldValues(i);
                // The elevation column is found by name for each record; if the table has no ELEV
                // field, IndexOf returns -1 and the lookup below throws.
                int elevationIndex = Array.IndexOf(shapeFile.GetAttributeFieldNames(), "ELEV");

                // Parsed with the invariant culture, so a decimal point is read the same under
                // every system locale; for example "12.5" gives 12.5.
                float meshElevationValue = float.Parse(elevationValues[elevationIndex], System.Globalization.CultureInfo.InvariantCulture);
               
                mesh.Contours.Add(new Contour(new List<Vector3>(geometriesTemp), meshElevationValue));
            }

            // The temporary parts exist only for the duration of this call: the reader is disposed
            // first and the three files are then removed, leaving the fixed names free for the
            // next extraction.
            shapeFile.Dispose();
            File.Delete(Path.Combine(folder, "surfaceContours.shp"));
            File.Delete(Path.Combine(folder, "surfaceContours.shx"));
            File.Delete(Path.Combine(folder, "surfaceContours.dbf"));

            return mesh;
        }

    /// <summary>
    /// Handler for the single-surface load: wraps the listed surface in a SurfaceClient with both
    /// textures and registers it with the loader. The surface must already be in _surfaces, which
    /// GetSurfaceRawFromCloud ensures before downloading the metadata.
    /// </summary>
    private void SurfaceLoadedSuccessfully(Texture2D heightMap, Texture2D hillShade, bool success, Guid id)
    {
        var surface = _surfaces.FirstOrDefault(item => item.ContentId.Equals(id));

        if (surface != null)
        {
            var surface2D = new SurfaceClient(surface);
            surface2D.SetHeightmapTexture(heightMap);
            surface2D.SetHillshadeTexture(hillShade);
            AddToSurfaceLoader(surface2D);
        }
        else
        {
            Debug.LogError("Surface MapObject not found");
        }
        
    }

    /// <summary>
    /// Builds the GeoJSON feature that accompanies a save: the surface's multipolygon as geometry,
    /// its SurfaceProperty as properties, and a bounding box computed from that geometry.
    /// </summary>
    private GeoJSON.Net.Feature.Feature GetDrawingData(ISurface surface2D)
    {
        var (avgX, avgY) = GeoJsonUtils.FindMidPointLatLonPosition(surface2D.GetMultiPolygon());
        var feature = new GeoJSON.Net.Feature.Feature(surface2D.GetMultiPolygon(), surface2D.SurfaceProperty);
        GeoJsonUtils.CreateAndAddBoundingBox(feature, feature.Geometry);
        return feature;
        }

        /// <summary>
        /// One feature per surface, in input order.
        /// </summary>
        public List<GeoJSON.Net.Feature.Feature> GetDrawingData(List<ISurface> surfaces) =>
            surfaces.Select(GetDrawingData).ToList();


        /// <summary>
        /// Logs an error and returns null when no listed surface has the id.
        /// </summary>
        public ISurface GetSurfaceById(Guid id)
        {
            var surface2D = _surfaces.FirstOrDefault(x => x.ContentId.Equals(id));
            if(surface2D!=null)
                return surface2D;          

            Debug.LogError("Surface Object is null in the surface manger");
            return null;
        }

        /// <summary>
        /// Returns the list itself, not a copy, so callers see later changes and their own changes
        /// alter the manager's list.
        /// </summary>
        public IList<ISurface> GetAllSurface2Ds() => _surfaces;

        //Saving surface related stuffs 
        delegate void OnGettingMetaDataFinishedDelegate(SurfaceMetaTextureFromCloud m, bool success);

        /// <summary>
        /// Callback for saves; the feature is the GeoJSON built from the surface and is passed on
        /// success and failure alike.
        /// </summary>
        public delegate void OnSaveToCloudFinishedDelegate(GeoJSON.Net.Feature.Feature f, bool success);

        /// <summary>
        /// Save sequence: GetSurfaceTextureFromCloud produces heightmap and hillshade, the surface
        /// is stamped with the original image and metadata, CreateOrUpdateSurface writes the
        /// record, and on success the zipped raw data is uploaded. The surface needs an entry in
        /// SurfaceCloudServices, or no step runs and callback is never called, and SurfaceRawData
        /// needs an entry for its ContentId, or the success handler throws.
        /// </summary>
        private void SaveSurfaceToCloud(ISurface newSurface2D, OnSaveToCloudFinishedDelegate callback)
        {
            var thisSurface2D = newSurface2D;

            void ZipDataRequest(HTTPRequest rawDataReq, HTTPResponse rawDataRes)
            {
                if (rawDataRes.IsNonNullAndSuccess())
                {
                    Debug.Log("Surface raw file saved Successfully with content id: " + thisSurface2D.ContentId.ToString());
                }
                else
                {
                    Debug.LogError("Surface raw file was not saved with error message: " + rawDataRes.FormatMessage());
                }
            }


            // Built once up front, so every outcome reports the same feature to the caller.
            var feature = GetDrawingData(newSurface2D);
            void SaveHttpRequest(HTTPRequest request, HTTPResponse response)
            {
                if (response.IsNonNullAndSuccess())
                {
                    Debug.Log("Surface saved Successfully");

                    //This is for saving the raw .gz data as a file.
                    var zip = SurfaceRawData[thisSurface2D.ContentId];
                    // The raw upload is started, not waited for: callback reports success as soon
                    // as the record is saved, and the upload's own result is only logged by
                    // ZipDataRequest.
                    SessionManager.Instance.WebClient.Upload(thisSurface2D.ContentId, zip, FileNameConstants.SurfaceRawZipFileName, ZipDataRequest);

                    callback.Invoke(feature, true);
                }
                else
                {
                    // The first failure stores 0 and resends; later failures resend while the
                    // stored count is at most MaxRetries. Trace: the count goes 0 to 1, 1 to 2,
                    // and so on up to 5 to 6 over six resends, and the next failure, seeing 6,
                    // reports failure.
                    if (_retryRequests.TryGetValue(request, out var retryCount))
                    {
                        if (retryCount <= MaxRetries)
                        {
                            IncreaseRetryCounterAndSendRequest();
                            return;
                        }
                    }
                    else
                    {
                        _retryRequests.Add(request, 0);
                        IncreaseRetryCounterAndSendRequest();
                        return;
                    }

                    callback?.Invoke(feature, false);
                    Debug.LogError("SurfaceManager.SaveSurfaceApi failed. " + response.FormatMessage());
                }

                void IncreaseRetryCounterAndSendRequest()
                {
                    // The postfix increment stores the count plus one but yields the old value, so
                    // the log shows how many resends came before this one.
                    var retryCount = _retryRequests[request]++;
                    Debug.LogError($"Failed uploading Surface: { thisSurface2D.Name }. Retries: {retryCount}");
                    request.Send();
                }
            }

            // The surface record is written only after hillshade and heightmap come back. On
            // failure here the save callback reports failure.
            GetSurfaceTextureFromCloud(newSurface2D, (meta, success) =>
            {
                if (success)
                {
                    // The original image and metadata are copied onto the surface so the record
                    // written next includes them.
                    thisSurface2D.OriginalImagePng = meta.OriginalSurfaceImage;
                    thisSurface2D.Metadata = meta.Metadata;
                    SessionManager.Instance.WebClient.CreateOrUpdateSurface(thisSurface2D, SaveHttpRequest);
                }
                else
                {
                    Debug.LogError($"Surface heightmap and hillShade was not received with error message");
                    callback?.Invoke(feature, false);
                }
            });
        }

        /// <summary>
        /// Turns the stored original image into display textures through the service and caches
        /// them. WGS84 surfaces request only a hillshade and use the original image as heightmap;
        /// other datums get heightmap and hillshade from one request. Without a SurfaceOriginalPng
        /// for this ContentId nothing is sent and callBack is never invoked.
        /// </summary>
        private void GetSurfaceTextureFromCloud(ISurface newSurface2D, OnGettingMetaDataFinishedDelegate callBack)
        {
            if (SurfaceCloudServices.Any(item => item.ContentId.Equals(newSurface2D.ContentId)))
            {
                // The stored entry must be a SurfaceOriginalPng; any other SurfaceCloudServices
                // type gives null from the cast and nothing is requested.
                var newSurfacePng = SurfaceCloudServices.FirstOrDefault(item => item.ContentId.Equals(newSurface2D.ContentId)) as
                    SurfaceOriginalPng;

                if (newSurfacePng != null)
                {
                    var decodedRawBytes = Convert.FromBase64String(newSurfacePng.OriginalPngImage);

                    var surfaceMetaTextureFromCloud = new SurfaceMetaTextureFromCloud(newSurface2D.ContentId);
                    
                    if (newSurface2D.GeodeticDatum.Equals("WGS84"))
                    {
                        SessionManager.Instance.WebClient.SurfaceHillShadeFromGdalZip(decodedRawBytes, new SurfaceClient(newSurface2D), newSurface2D.GeodeticDatum, (request, response) =>
                        {
                            if (response.IsNonNullAndSuccess())
                            {
                                var base64Result = JsonConvert.DeserializeObject<Dictionary<string, string>>(response.DataAsText)["result"];

                                byte[] fileBytes = Convert.FromBase64String(base64Result);
                                var fileJson = ExtractFilesFromZip(fileBytes);
                                var fileDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(fileJson);

                                string heightMap = (fileDict!["HillShading"].ToString());

                                surfaceMetaTextureFromCloud.Metadata = newSurfacePng.Metadata;
                                surfaceMetaTextureFromCloud.OriginalSurfaceImage = newSurfacePng.OriginalPngImage;
                                // For WGS84 the original image doubles as the heightmap.
                                surfaceMetaTextureFromCloud.HeightMap = newSurfacePng.OriginalPngImage;
                                surfaceMetaTextureFromCloud.HillShade = heightMap;

                                // An existing cache entry is updated in place and keeps its
                                // OriginalSurfaceImage; a new entry is added with all four fields
                                // set.
                                if (SurfaceTexturesFromCloud.Any(item =>
                                        item.ContentId.Equals(newSurface2D.ContentId)))
                                {
                                    var item = SurfaceTexturesFromCloud.FirstOrDefault(item =>
                                        item.ContentId.Equals(newSurface2D.ContentId));
                                    if (item != null)
                                    {
                                        item.Metadata = surfaceMetaTextureFromCloud.Metadata;
                                        item.HeightMap = surfaceMetaTextureFromCloud.HeightMap;
                                        item.HillShade = surfaceMetaTextureFromCloud.HillShade;
                                    }
                                }
                                else 
                                { 
                                    SurfaceTexturesFromCloud
                                    .Add(surfaceMetaTextureFromCloud);
                                }

                                

                                Debug.Log("Surface heightmap and hillShade received Successfully");
                                callBack.Invoke(surfaceMetaTextureFromCloud, true);
                            }
                            else
                            {
                                // On failure the callback still receives the new, mostly empty
                                // meta object, together with success false.
                                callBack.Invoke(surfaceMetaTextureFromCloud, false);
                                Debug.LogError(
                                    $"Surface heightmap and hillShade was not received with error message: {response.FormatMessage()}");
                            }
                        });
                    }
                    else
                    {
                        // Non-WGS84 surfaces receive both textures from this one request, under
                        // the HeightMap and HillShade keys of the unpacked JSON.
                        SessionManager.Instance.WebClient.SurfaceHeightMapHillShadeFromGdalZip(decodedRawBytes, newSurface2D, (request, response) =>
                        {
                            if (response.IsNonNullAndSuccess())
                            {
                                var base64Result = JsonConvert.DeserializeObject<Dictionary<string, string>>(response.DataAsText)["result"];

                                byte[] fileBytes = Convert.FromBase64String(base64Result);
                                var fileJson = ExtractFilesFromZip(fileBytes);
                                var fileDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(fileJson);

                                string heightMap = (fileDict!["HeightMap"].ToString());
                                string hillShade = (fileDict!["HillShade"].ToString());

                                surfaceMetaTextureFromCloud.Metadata = newSurfacePng.Metadata;
                                surfaceMetaTextureFromCloud.OriginalSurfaceImage = newSurfacePng.OriginalPngImage;
                                surfaceMetaTextureFromCloud.HeightMap = heightMap;
                                surfaceMetaTextureFromCloud.HillShade = hillShade;

                                if (SurfaceTexturesFromCloud.Any(item =>
                                        item.ContentId.Equals(newSurface2D.ContentId)))
                                {
                                    var item = SurfaceTexturesFromCloud.FirstOrDefault(item =>
                                        item.ContentId.Equals(newSurface2D.ContentId));
                                    if (item != null)
                                    {
                                        item.Metadata = surfaceMetaTextureFromCloud.Metadata;
                                        item.HeightMap = surfaceMetaTextureFromCloud.HeightMap;
                                        item.HillShade = surfaceMetaTextureFromCloud.HillShade;
                                    }
                                }
                                else 
                                { 
                                    SurfaceTexturesFromCloud
                                    .Add(surfaceMetaTextureFromCloud);
                                }
                                

                                Debug.Log("Surface heightmap and hillShade received Successfully");
                                callBack.Invoke(surfaceMetaTextureFromCloud, true);
                            }
                            else
                            {
                                callBack.Invoke(surfaceMetaTextureFromCloud, false);
                                Debug.LogError(
                                    $"Surface heightmap and hillShade was not received with error message: {response.FormatMessage()}");
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Normalizes the uv coordinates of the meshes of a surface map object shown in the 2D view.
        /// </summary>
        /// <param name="subLayerContentId"></param>
        /// <param name="mapObjectContentId"></param>
        public void NormalizeSurfaceContent(Guid subLayerContentId, Guid mapObjectContentId)
        {
            // The map object is found by comparing ids as strings; nothing is normalised unless it
            // is in the sublayer and the current view is the 2D view.
            var subLayer = Singleton<ContentManager>.Instance.ContentFactory.GetMapObjectSubLayerFromId(subLayerContentId);
            var surfaceObjectToNormalize = subLayer?.MapObjects.FirstOrDefault(item => item.ContentId.ToString().Equals(mapObjectContentId.ToString()));

            if (surfaceObjectToNormalize != null)
            {
                if (Singleton<ContentManager>.Instance.CurrentViewType is ViewMode2D viewMode2D)
                {
                    var surfaceObject2D = surfaceObjectToNormalize as GeologicalSurface;

                    var renderer = viewMode2D.LayerRenderers[subLayer!];
                    renderer.transform.Rotate(0, 0, 0);

                    // Only GeologicalSurface map objects have their mesh uvs normalised; any other
                    // type passes through with just the log calls.
                    if (surfaceObject2D != null)
                        foreach (var mesh in surfaceObject2D.GeoMeshData)
                            mesh.NormalizeUvs();

                    Debug.Log(renderer.name);
                }
            }
            
            // Logged on every call, whether or not anything was normalised.
            Debug.Log("Surface Added To Layer");
        }

        /// <summary>
        /// Local counterpart of GetSurfaceMetaImageFile for ZMapPlus files: the reader parses the
        /// header, the texture is built from the file and stored as base64 PNG, and the header is
        /// mapped to GeoTIFF-style metadata. The result goes into SurfaceCloudServices under
        /// contentId, which is what later lets SaveSurfaceToCloud find it.
        /// </summary>
        public SurfaceCloudServices LoadZmapPlusSurface(string surfacePath, Guid contentId)
        {
            var reader = new ZMapPlusReader();
            reader.Init(surfacePath);

            var textureCreation = new SurfaceTextureCreation();

            var originSurface2dTexture = textureCreation.LoadZmapPlusSurface(surfacePath);

            var metaData = textureCreation.MapZMapPlusHeaderToGeoTiffMetadata(reader.ZmapPlusMetaData!);

            // The first argument is the depth-value string that GetSurfaceMetaImageFile takes from
            // CorrectDepthValue; here it is fixed to "false".
            var originalSurface2dTexture = new SurfaceOriginalPng("false", metaData, Convert.ToBase64String(originSurface2dTexture.EncodeToPNG()))
            {
                ContentId = contentId
            };

            SurfaceCloudServices.Add(originalSurface2dTexture as SurfaceCloudServices);

            return originalSurface2dTexture;
        }

        /// <summary>
        /// Deletion is a chain of three requests: fetch the content record to learn the stored
        /// item's id, delete that item with DeleteCosmosItem, then delete the content under the
        /// same id. ClearMapObject runs only after both deletions succeed; a failure at any step
        /// stops the chain and is only logged.
        /// </summary>
        public void DeleteSurface(MapObject mapObject)
        {
            void GetContentCallback(HTTPRequest req, HTTPResponse res)
            {
                if (res.IsNonNullAndSuccess())
                {
                    var surface2DContent = JsonConvert.DeserializeObject<SurfaceDataForContentModel>(res.DataAsText);
                    // The id used for both remote deletions comes from the fetched record, not
                    // from the map object's ContentId.
                    var surfaceIdOnCosmos = Guid.Parse(surface2DContent.SurfaceResult.id);

                    Debug.Log($"Surface Cosmos data Item to be deleted  { FileNameConstants.DrawingDataFileName } with content id : { surfaceIdOnCosmos}");
                    SessionManager.Instance.WebClient.DeleteCosmosItem(surfaceIdOnCosmos, "Surface", FileNameConstants.DrawingDataFileName,
                        (req2, res2) =>
                        {
                            if (res2!= null && res2.IsSuccess)
                            {
                                Debug.Log($"Surface Cosmos Item deleted with a result of {res2?.StatusCode}: {res2?.Message}");
                                SessionManager.Instance.WebClient.DeleteContent(surfaceIdOnCosmos,
                                    (req3, res3) =>
                                    {
                                        if (res3.IsNonNullAndSuccess())
                                        {
                                            Debug.Log($"Surface Content deleted with a result of {res3?.StatusCode} {res3?.Message}.");
                                            ClearMapObject(mapObject);
                                        }
                                        else
                                        {
                                            Debug.Log($"Surface Content could not be deleted with a result of {res3?.StatusCode} {res3?.Message}.");
                                        }
                                    });
                            }
                            else
                            {
                                Debug.Log($"Surface Cosmos Item could not be deleted with status code: {res2?.StatusCode} and error message: {res2?.Message}");
                            }
                        });
                }
                else
                {
                    Debug.LogError("Surface delete: Could not get the content for the request content id. Error: " + res.FormatMessage());
                }
            }

            SessionManager.Instance.WebClient.GetContent(mapObject.ContentId, GetContentCallback);
        }

        private void ClearMapObject(MapObject mapObject)
        {
            // Local cleanup runs in this order: sublayer entry, search keys, saved popup settings,
            // loader entry, listed surface, and last the map object itself, which is disposed
            // after every lookup by its ContentId is done.
            Singleton<DataManager>.Instance.DeleteItemFromSublayer(mapObject.ContentId);
            SearchManager.GetManager().RemoveKeys(new List<MapObject> { mapObject });
            // A map object never registered with the surface loader has no popup settings to
            // remove here.
            // The user's saved popup settings for the surface are removed before the loader entry,
            // while the object is still reachable.
            if (SurfaceObjectCollection.TryGetValue(mapObject.ContentId, out var surfaceObject))
                ApplicationSettings.UserPreferences.SurfaceSettingsCollection.RemoveSurfacePopupUserSetting(surfaceObject.SurfacePopupUserSettings);
            // Dictionary.Remove on an absent key just returns false, so this runs whether or not
            // the object was registered.
            SurfaceObjectCollection.Remove(mapObject.ContentId);
            var surface2D = _surfaces.FirstOrDefault(item => item.ContentId.Equals(mapObject.ContentId));
            if (surface2D != null)
                _surfaces.Remove(surface2D);
            mapObject.Dispose();
        }

        /// <summary>
        /// Funtion to create a zip from a string file (ASCII XYZ)
        /// </summary>
        /// <param name="text"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public byte[] CreateZipFromText(string text, string fileName)
        {
            // The archive is opened with leaveOpen true and disposed before ToArray, because the
            // zip's closing directory is written only on dispose and the memory stream must still
            // be readable afterwards.
            using (var memoryStream = new MemoryStream())
            {
                using (var zip = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    // StreamWriter writes UTF-8 without a byte order mark by default, so the entry
                    // holds the text's plain UTF-8 bytes.
                    using (var writer = new StreamWriter(zip.CreateEntry(fileName).Open()))
                    {
                        writer.Write(text);
                    }
                }

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Zips data as a single entry named entryName, with the same dispose-before-ToArray order
        /// as CreateZipFromText.
        /// </summary>
        public byte[] CreateZipFromByteArray(byte[] data, string entryName)
        {
            using (var memoryStream = new MemoryStream(data))
            {
                using (var outputStream = new MemoryStream())
                {
                    using (var zip = new ZipArchive(outputStream, ZipArchiveMode.Create, true))
                    {
                        using (var fileStream = zip.CreateEntry(entryName).Open())
                        {
                            memoryStream.CopyTo(fileStream);
                        }
                    }

                    return outputStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Function to extract files from a zip
        /// </summary>
        /// <param name="zipData"></param>
        /// <returns></returns>
        private string ExtractFilesFromZip(byte[] zipData)
        {
            // Every entry is read, but only the first entry's bytes are returned, decoded as UTF-8
            // text; an archive with no entries makes the final index throw.
            var unzippedData = new List<byte[]>();

            using (var memoryStream = new MemoryStream(zipData))
            {
                using (var archive = new ZipArchive(memoryStream))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        using (var outputStream = new MemoryStream())
                        {
                            entry.Open().CopyTo(outputStream);
                            string[] filename = entry.Name.Split('.');
                            unzippedData.Add(outputStream.ToArray());
                        }
                    }
                }
            }

            return Encoding.UTF8.GetString(unzippedData[0]);
        }

        /// <summary>
        /// Maps each entry's bytes to the text after the first dot in its name; for example
        /// "contours.shp" is stored under "shp". A name without a dot makes filename[1] throw, and
        /// two entries with the same key make Add throw.
        /// </summary>
        private Dictionary<string, byte[]> ExtractContoursFromZip(byte[] zipData)
        {
            var unzippedData = new Dictionary<string, byte[]>();

            using (var memoryStream = new MemoryStream(zipData))
            {
                using (var archive = new ZipArchive(memoryStream))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        using (var outputStream = new MemoryStream())
                        {
                            entry.Open().CopyTo(outputStream);
                            string[] filename = entry.Name.Split('.');
                            unzippedData.Add(filename[1], outputStream.ToArray());
                        }
                    }
                }
            }

            return unzippedData;
        }


        /// <summary>
        /// return a single surface based on a content id
        /// </summary>
        /// <param name="surfaceContentId"></param>
        /// <returns></returns>
        public SurfaceObject2D? GetSurface(Guid surfaceContentId)
        {
            // Returns null for ids never registered with the loader, which is how
            // UpdateSurfacesListWithMapObject skips unregistered surfaces.
            if(SurfaceObjectCollection.TryGetValue(surfaceContentId, out var surface ))
                return surface;
            
            return null;
        }
    }
}
