/*
 * Keeps the list of presentations, the active presentation and its slides, and syncs them with
 * cloud content storage and local JSON files. When the manager starts, it downloads every
 * presentation content entry and parses each file into the list. Edits to the active presentation
 * reach the cloud through a delayed save. Activating a slide runs a coroutine that applies the
 * slide's stored layers, filters, UI layout, widgets, surfaces, lightbox image and camera view in
 * a fixed order. Keyboard input in Update steps through the slides while a presentation is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using DG.Tweening;
using Dorvorio.Core.AuditInfo;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models;
using Dorvorio.Models.API.Content;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Models.Presentations;
using Dorvorio.Models.Presentations.Old;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Presentations;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Internal;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Sentry;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Dorvorio.Core.Managers.ContentManagers
{
    public class PresentationManager : AbstractManager
    {
        private static PresentationManager _instance;

        public static PresentationManager Instance => GetInstance<PresentationManager>(ref _instance);

        public Presentation CurrentActive => ActivePresentation.Value;

        private LightboxModal Lightbox => UiManager.Instance.Modals.GetModal<LightboxModal>();

        /// <summary>
        /// Observable state for UI and other managers; its change handler, set in Init, keeps
        /// HasActivePresentation in step with it.
        /// </summary>
        public readonly Watchable<Presentation> ActivePresentation = new Watchable<Presentation>();
        /// <summary>
        /// The slide most recently passed to ActivateSlide. StepSlide counts from it, and it is
        /// null when no slide of the current presentation has been activated yet.
        /// </summary>
        public readonly Watchable<Slide> LastActivatedSlide = new Watchable<Slide>();
        public readonly BoolWatchable HasActivePresentation = new BoolWatchable();
        public readonly BoolWatchable PresentationModeActive = new BoolWatchable();

        /// <summary>
        /// Every presentation known to the manager, from the cloud, from imports and from newly
        /// created ones. Entries are unique by ContentId wherever they are added through the parse
        /// and import paths.
        /// </summary>
        private readonly List<Presentation> _all = new List<Presentation>();

        public Action OnPresentationsCollectionChanged;
        public Action OnLoadedPresentations;

        public readonly BoolWatchable IsLoading = new BoolWatchable();

        public Action OnLoadingFailed;

        /// <summary>
        /// HasActivePresentation is wired before the cloud load starts, so it follows every later
        /// activation.
        /// </summary>
        protected override void Init()
        {
            ActivePresentation.OnChanged += pres =>
            {
                HasActivePresentation.Value = pres != null;
            };

            LoadPresentationsFromCloud();
        }

        public Presentation[] GetAll()
        {
            return _all.ToArray();
        }

        /// <summary>
        /// The new presentation is activated and listed before its cloud entry is created.
        /// Listeners then see the updated collection.
        /// </summary>
        public void NewPresentation()
        {
            var newPresentation = Presentation.New;
            ActivatePresentation(newPresentation);
            _all.Add(newPresentation);
            CreateAndSavePresentationToCloud(newPresentation);
            OnPresentationsCollectionChanged?.Invoke();
        }

        private void AddImportedPresentation(Presentation pres, bool saveToCloud)
        {
            ActivatePresentation(pres);

            // A file exported from a presentation in the list replaces it, as its save overwrites that content.
            _all.RemoveAll(x => x.ContentId.Equals(pres.ContentId));
            _all.Add(pres);

            if(saveToCloud)
            {
                CreateAndSavePresentationToCloud(pres);
            }

            OnPresentationsCollectionChanged?.Invoke();
            
            // Reloads from the cloud. ParseAndAddPresentation skips ContentIds already listed, so
            // only presentations not yet present are added.
            LoadPresentationsFromCloud();
        }

        /// <summary>
        /// Unloads the previous active presentation and hooks the change callback to the delayed
        /// save. It uses assignment, so it replaces a direct-save handler that
        /// ParseAndAddPresentation may have attached. LastActivatedSlide is cleared so the next
        /// step starts from one end of the deck.
        /// </summary>
        public void ActivatePresentation(Presentation pres)
        {
            CurrentActive?.UnLoad();

            pres.OnAnyChange = () => DirtyPresentation(pres);
            ActivePresentation.Value = pres;

            LastActivatedSlide.Value = null;

            // Renumbers the slides whenever the collection's order changes.
            pres.SlideCollection.OnOrderChanged += UpdateIndex;
        }

        public void CreateNewBasicSlide()
        {
            CreateNewSlide(false, false, true, false, false);
        }

        /// <summary>
        /// Builds a slide from the current app state. Each flag chooses which part of the state is
        /// captured, and CreateNewBasicSlide captures only the camera navigation.
        /// </summary>
        private void CreateNewSlide
        (
            bool includeLayers,
            bool includeFilters,
            bool includeNavigation,
            bool includeUiLayout,
            bool includeAttributeTable
        )
        {
            // Creates and activates a presentation when none is active, so CurrentActive is
            // non-null below.
            if(!HasActivePresentation) NewPresentation();

            var state = new Slide.State();

            var currentAuditInfo = AuditInfoUtils.GetCurrent();

            state.AuditInfo = currentAuditInfo;
            // The default name is the creator followed by the short date. That date can contain
            // "/", which the image export later replaces.
            state.Name = state.AuditInfo.CreatedBy + " " + state.AuditInfo.DateCreated.ToShortDateString();
            state.EnterSpeed = 4;
            // One-based number that places the slide after the existing ones. For example, with 3
            // slides this is 4.
            state.SlideNumber = CurrentActive.SlideCount + 1;

            var isWellboreModeEnabled = CameraManager.Instance.CurrentViewType.Value ==
                                        ViewType.Wellbore;

            // Layer settings and UI layout are not captured in the wellbore view. ActivateSlide
            // likewise skips them when a slide's navigation is a wellbore view.
            if(includeLayers && !isWellboreModeEnabled)
            {
                state.LayerSettings = LayerManager.Instance.GetActiveLayerSettings();
            }

            if(includeFilters)
            {
                state.FilterSettings = FilterManager.Instance.GetCurrentFilterSettings();
            }

            if(includeNavigation)
            {
                state.NavigationProperties = CameraManager.Instance.ActiveCamera.GetCurrentState(true);
            }

            if(includeUiLayout && !isWellboreModeEnabled)
            {
                state.UiLayoutSettings = UiLayoutSettings.Current;
            }

            var newSlide = new Slide(state);

            // The thumbnail is filled in from the screenshot callback, which may run after the
            // slide has been added below.
            ImageUtils.TakeScreenshot(
                ImageUtils.ThumbnailWidth, ImageUtils.ThumbnailHeight,
                tex => newSlide.Thumbnail = tex
            );

            AddSlide(newSlide);
        }

        /// <summary>
        /// A negative index, the default, appends the slide. Otherwise the slide is inserted at the
        /// given position.
        /// </summary>
        private void AddSlide(Slide existingSlide, int index = -1)
        {
            if(index < 0)
                CurrentActive.SlideCollection.Add(existingSlide, Order.Last);
            else
                CurrentActive.SlideCollection.Add(existingSlide, index);
        }

        /// <summary>
        /// Numbers slides from 1 by collection position. For example, after a slide is inserted at
        /// index 2 of four, it gets number 3 and the later slides shift up by one.
        /// </summary>
        public void UpdateIndex()
        {
            foreach(var slide in CurrentActive.SlideCollection)
            {
                slide.Number = CurrentActive.SlideCollection.IndexOf(slide) + 1;
            }
        }

        public void DuplicateSlide(int slideIndex)
        {
            DuplicateSlide(CurrentActive.SlideCollection[slideIndex]);
        }

        /// <summary>
        /// Copies the original's state into a new slide placed directly after it. It then
        /// renumbers, since the insert shifts every later slide.
        /// </summary>
        public void DuplicateSlide(Slide original)
        {
            var index = CurrentActive.SlideCollection.IndexOf(original);

            var overNewSlide = new Slide(original.GetState());

            AddSlide(overNewSlide, index + 1);

            UpdateIndex();
        }

        public void DeleteSlide(int slideIndex)
        {
            DeleteSlide(CurrentActive.SlideCollection[slideIndex]);
        }

        public void DeleteSlide(Slide slide)
        {
            CurrentActive.SlideCollection.Remove(slide);
        }

        ////

        private Coroutine _slideCoroutine;

        /// <summary>
        /// Both end-jumps do nothing when there is no active presentation or it has no slides,
        /// because ActivateSlide ignores null.
        /// </summary>
        public void ActivateFirstSlide()
        {
            ActivateSlide(CurrentActive?.Slides.FirstOrDefault());
        }

        public void ActivatePreviousSlide()
        {
            StepSlide(-1);
        }

        public void ActivateNextSlide()
        {
            StepSlide(+1);
        }

        public void ActivateLastSlide()
        {
            ActivateSlide(CurrentActive?.Slides.LastOrDefault());
        }

        /// <summary>
        /// Moves by step with wraparound. With 5 slides and slide index 4 active, +1 gives 5, which
        /// is above maxIndex 4, so the result is 0. From index 0, -1 gives -1, which wraps to 4.
        /// </summary>
        private void StepSlide(int step)
        {
            Debug.Log($"StepSlide {step}");
            if(CurrentActive != null && CurrentActive.SlideCount > 0)
            {
                int newIndex = 0;
                int maxIndex = CurrentActive.SlideCount - 1;

                if(LastActivatedSlide.Value == null)
                { /// no slide is currently loaded
                    // With nothing activated yet, going back starts at the last slide and going
                    // forward starts at the first.
                    newIndex = step < 0 ? maxIndex : 0;
                }
                else
                {
                    newIndex = (LastActivatedSlide.Value != null
                                   ? CurrentActive.SlideCollection.IndexOf(LastActivatedSlide.Value)
                                   : 0) + step;

                    if(newIndex < 0) newIndex = maxIndex;
                    if(newIndex > maxIndex) newIndex = 0;
                }

                ActivateSlide(newIndex);
            }
        }

        private void ActivateSlide(int slideIndex)
        {
            ActivateSlide(CurrentActive.SlideCollection[slideIndex]);
        }

        /// <summary>
        /// Only one transition runs at a time: starting a new one stops the previous coroutine
        /// where it is. LastActivatedSlide is set as soon as the coroutine starts, so a quick
        /// second key press steps from this slide even while its transition is still running.
        /// </summary>
        public void ActivateSlide(Slide slide)
        {
            if(slide == null) return;

            if(_slideCoroutine != null) StopCoroutine(_slideCoroutine);
            _slideCoroutine = StartCoroutine(ActivateSlideCoroutine());

            IEnumerator ActivateSlideCoroutine()
            {
                // A slide whose navigation is a wellbore view keeps the current layers, UI layout,
                // widgets and surfaces. Only filters, the lightbox and navigation are applied for
                // it.
                var isWellboreModeActive =
                    slide.HasNavigationMeta &&
                    slide.NavigationProperties.ViewType == ViewType.Wellbore;

                if(slide.HasLayersMeta && !isWellboreModeActive)
                {
                    // Each step is yielded, so the next setting is applied only after the previous
                    // manager's coroutine has finished.
                    yield return LayerManager.Instance.SetLayerSettings(slide.LayerSettings);
                }

                if(slide.HasFiltersMeta)
                {
                    yield return FilterManager.Instance.SetFilterSettings(slide.FilterSettings);
                }

                if(slide.HasUiLayoutMeta && !isWellboreModeActive)
                {
                    yield return UiManager.Instance.BuildLayout(slide.UiLayoutSettings);
                }

                if(slide.HasUiWidgetsMeta && !isWellboreModeActive)
                {
                    yield return UiManager.Instance.UiContainer
                       .Widgets.SetWidgetLayout(slide.UiWidgetsSettings);
                }

                if(slide.HasSurfaceSettingsMeta && !isWellboreModeActive)
                {
                    DataManagerFactory.GetSurfaceManager().SetSurfaceSettings(slide.SurfaceSettings);
                }

                // The lightbox is shown when the background image has a valid id or the slide
                // carries the old-image flag. Otherwise an open lightbox is closed.
                var hasValidLightbox = slide.GraphicsOverlay.BackgroundImage.HasValidId ||
                                       slide.OldSlideImageFix;

                if(hasValidLightbox)
                {
                    Lightbox.SetOpen(true);

                    // With no URL, the image object is shown directly. With a URL, the image is
                    // loaded as content through an image loader and shown with the slide's fit
                    // setting.
                    if(slide.GraphicsOverlay.BackgroundImage.Url.IsNullOrWhitespace())
                    {
                        Lightbox.SetSlideshow(new[] { slide.GraphicsOverlay.BackgroundImage.GetImage() });
                    } else
                    {
                        var urlLoader = new ImageCollectionLoader(
                            new[] { slide.GraphicsOverlay.BackgroundImage.Url },
                            UrlSprite.LoadType.Content
                        );

                        Lightbox.SetSlideshow(urlLoader, 0, slide.GraphicsOverlay.BackgroundImageFit);
                    }

                    // The pause after opening or closing the lightbox comes before navigation,
                    // which needs the layout to have settled.
                    yield return new WaitForSeconds(0.5f);

                    yield return new WaitForEndOfFrame();
                }
                else if(Lightbox.IsOpen)
                {
                    Lightbox.Close();

                    yield return new WaitForSeconds(0.5f);

                    yield return new WaitForEndOfFrame();
                }

                /// Navigation is last so it can
                /// react to any potential
                /// size changes

                if(slide.HasNavigationMeta)
                {
                    CameraManager.Instance.NavigateTo(
                        slide.NavigationProperties,
                        slide.EnterSpeed
                    );

                    // Waits a frame after starting the camera move so the coroutine ends after
                    // navigation has begun.
                    yield return new WaitForEndOfFrame();
                }
            }

            LastActivatedSlide.Value = slide;
        }

        ////

        private void LoadFromLocalStorage(string filePath)
        {
            // Reads the whole file as text and hands it to the same parser as the cloud load. Any
            // parse failure propagates to the caller.
            var text = System.IO.File.ReadAllText(filePath);

            ParseAndAddPresentation(text);
        }

        public void LoadPresentationsFromCloud()
        {
            // Cleared when the content list response arrives. That happens before the individual
            // presentation files have been fetched.
            IsLoading.Value = true;

            SessionManager.Instance.WebClient.GetAllContentOfType(ContentTypeConstants.Presentation, GotPresentationsAsContent);
        }

        private void GotPresentationsAsContent(HTTPRequest req, HTTPResponse res)
        {
            IsLoading.Value = false;

            // Content entries with no files are skipped. Every file of each remaining entry is
            // then downloaded separately.
            if(res.IsNonNullAndSuccess())
            {
                var contents = new List<Content>();
            
                foreach(var result in JsonConvert.DeserializeObject<GetMultipleContentModel>(res.DataAsText).result)
                {
                    var content = new Content(result.id);

                    if(result.files.Any())
                    {
                        foreach(var file in result.files)
                        {
                            var fileName = file.fileName;
                            var url      = file.url;
            
                            content.Files.Add(new ContentFile(fileName, url));
                        }
                    
                        contents.Add(content);
                    }
                }
                
                foreach(var content in contents)
                {
                    foreach(var file in content.Files)
                    {
                        // Each file is parsed as its own download completes, so presentations can
                        // appear in any order, one OnLoadedPresentations call per added entry.
                        SessionManager.Instance.WebClient.GetContentFromUrl(file.Url, (rq, rs) =>
                        {
                            if(rs.IsNonNullAndSuccess())
                            {
                                var textData = rs.DataAsText;
                                ParseAndAddPresentation(textData);   
                            }
                            else
                            {
                                // A failed file is only logged, and the other files still load.
                                Debug.LogWarning(
                                    "Failed loading single presentation" +
                                    "\nFile: " + file.FileName +
                                    "\nurl: " + file.Url +
                                    "\n" + rs.FormatMessage()
                                );
                            }
                        });
                    }
                }
            }
            else
            {
                // OnLoadingFailed fires only when the list of content entries itself fails, not
                // for single files.
                Debug.LogError("Failed loading presentations: " + res.FormatMessage());

                OnLoadingFailed?.Invoke();
            }
        }

        /// <summary>
        /// Parses presentation text and adds it to the list unless a presentation with the same
        /// ContentId is already there.
        /// </summary>
        private void ParseAndAddPresentation(string textData)
        {
            // Tries the current JSON format first, then the old format, then the debug parser. If
            // all three throw, the last exception is written out and rethrown to the caller.
            Presentation GetPresentation()
            {
                try
                {
                    var parsed = JsonConvert.DeserializeObject<PresentationJson>(textData);

                    parsed.Slides.FirstOrDefault()?.ToNiceObject();

                    return parsed.ToNiceObject();
                }
                catch(Exception)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<PresentationJsonOld>(textData).ToPresentationNew();
                    }
                    catch(Exception)
                    {
                        try
                        {
                            return PresentationJson.ParseDebug(textData).ToNiceObject();
                        }
                        catch(Exception ex)
                        {
                            Console.WriteLine(ex);
                            throw;
                        }
                    }
                }
            }

            var importedPresentation = GetPresentation();

            if
            (
                !_all.HasAny(x => x.ContentId.Equals(importedPresentation.ContentId))
            )
            {
                // Presentations loaded this way save straight to the cloud on each change until
                // they are activated. Activation then replaces this handler with the delayed save.
                importedPresentation.OnAnyChange += () =>
                {
                    SavePresentationToCloud(importedPresentation);
                };
                
                _all.Add(importedPresentation);

                OnLoadedPresentations?.Invoke();
            }
        }

        /// <summary>
        /// The presentation with unsaved edits waiting for the delayed save, or null when nothing
        /// is pending.
        /// </summary>
        private Presentation _dirtyPresentation;

        /// <summary>
        /// Remembers the edited presentation and registers the delayed save under one fixed timer
        /// id. If another presentation was still pending, it is saved right away so its edits are
        /// not dropped when the target changes.
        /// </summary>
        private void DirtyPresentation(Presentation presentation)
        {
            if(_dirtyPresentation != null && _dirtyPresentation != presentation)
            {
                SaveDirtyPresentation();
            }

            _dirtyPresentation = presentation;

            InputHandler.Instance.CallTimerId("presentations-save", 5, SaveDirtyPresentation);
        }

        /// <summary>
        /// Clears the pending presentation after requesting the upload, so a later timer call does
        /// nothing until there is another edit.
        /// </summary>
        private void SaveDirtyPresentation()
        {
            if(_dirtyPresentation == null) return;

            SavePresentationToCloud(_dirtyPresentation);

            _dirtyPresentation = null;
        }

        /// <summary>
        /// Writes the current JSON format, which ParseAndAddPresentation tries first when reading.
        /// </summary>
        public void SavePresentationToPath(Presentation presentation, string path)
        {
            var jsonString = JsonConvert.SerializeObject(new PresentationJson(presentation));

            System.IO.File.WriteAllText(path, jsonString);
        }

        /// <summary>
        /// Creates the cloud content entry. The presentation's JSON is uploaded in
        /// PresentationCreated once that request succeeds.
        /// </summary>
        private void CreateAndSavePresentationToCloud(Presentation presentation)
        {
            Debug.Log(presentation.Name);
            Debug.Log(presentation.ContentId.ToString());
            SessionManager.Instance.WebClient.CreateContent(
                presentation.ContentId,
                presentation.ContentType,
                PresentationCreated);
        }

        /// <summary>
        /// On success, uploads the presentation that is active when the response arrives. A failed
        /// create is not logged here.
        /// </summary>
        private void PresentationCreated(HTTPRequest req, HTTPResponse res)
        {
            if(res.IsNonNullAndSuccess())
            {
                Debug.Log($"Presentation Created with a result of {res.StatusCode} {res.Message}.");

                SavePresentationToCloud(ActivePresentation);
            }
        }

        /// <summary>
        /// Serializes to the current JSON format as UTF-8 bytes and uploads under the
        /// presentation's ContentId. The file name is the id followed by "_presentation.json".
        /// </summary>
        private void SavePresentationToCloud(Presentation presentation)
        {
            var jsonString = JsonConvert.SerializeObject(new PresentationJson(presentation));
            var bytes = System.Text.Encoding.UTF8.GetBytes(jsonString);

            var id = presentation.ContentId;

            SaveAsContent(id, bytes, id + "_presentation.json");
        }

        private void SaveAsContent(Guid id, byte[] presAsBytes, string fileName)
        {
            SessionManager.Instance.WebClient.Upload(id, presAsBytes, fileName, PresentationSaved);
        }

        private void SaveAsCosmosItem(Guid id, byte[] presAsBytes, string fileName)
        {
            SessionManager.Instance.WebClient.AddToCosmos(id, fileName, presAsBytes, PresentationSaved);
        }

        /// <summary>
        /// Only logs the status and message, and does not retry on failure.
        /// </summary>
        private void PresentationSaved(HTTPRequest req, HTTPResponse res)
        {
            Debug.Log($"Presentation Uploaded with a result of {res.StatusCode} {res.Message}.");
        }

        ////

        private void SavePresentationAsImages(string path)
        {
            // Exports the active presentation's slide thumbnails into the given folder.
            StartCoroutine(SaveSlidesAsImages(CurrentActive, path));
        }

        private IEnumerator SaveSlidesAsImages(Presentation presentation, string path)
        {
            for(int i = 0; i < presentation.SlideCollection.Count; ++i)
            {
                var slide = presentation.SlideCollection[i];
                var index = i;

                // Each slide waits 2.5 seconds before its thumbnail is written, including the
                // first.
                yield return new WaitForSeconds(2.5f);

#pragma warning disable 618
                // File names use the 0-based position, for example "0 Intro"; characters a file
                // name can't hold (the "/" of a default name's date) become "_".
                ImageUtils.SaveToDisk(slide.Thumbnail, path,
#pragma warning restore 618
                    index + " " + string.Join("_", slide.Name.Split(System.IO.Path.GetInvalidFileNameChars()))
                );
            }
        }

        ////

        public void DeletePresentation(Presentation presentation)
        {
            /// List
            _all.Remove(presentation);

            /// Save
            SessionManager.Instance.WebClient.DeleteContent(presentation.ContentId, OnPresentationDeleted);

            OnPresentationsCollectionChanged?.Invoke();
        }

        private void OnPresentationDeleted(HTTPRequest req, HTTPResponse res)
        {
            Debug.Log($"Presentation Deleted with a result of {res.StatusCode} {res.Message}.");
        }

        /// <summary>
        /// Slide keys work whenever a presentation is active.
        /// </summary>
        private bool IsPresentationMode()
        {
            return HasActivePresentation.Value;
        }

        /// <summary>
        /// Saves slide images into the chosen folder and remembers that folder for the next
        /// browser. A cancel only logs and returns.
        /// </summary>
        public void ExportPresentationAsImagesWithFileBrowser()
        {
            UploadManager.Instance
               .OpenFolderInFileBrowser(
                   (cancelled, path) =>
                   {
                       if(cancelled)
                       {
                           Debug.Log("File save was canceled.");
                           return;
                       }

                       SavePresentationAsImages(path);

                       UploadManager.Instance.SaveLastUsedPath(path);
                   }
               );
        }

        /// <summary>
        /// The file is parsed only as the current JSON format, then imported, activated and saved
        /// to the cloud. An entry with the same ContentId is replaced.
        /// </summary>
        public void ImportPresentationWithFileBrowser()
        {
            var extensions = new[] { "json" };
            FileBrowser.OpenFilePanel(
                "Import presentation",
                UploadManager.Instance.GetLastUsedPath(),
                extensions,
                "Import",
                (bool cancelled, string path) =>
                {
                    if(!cancelled)
                    {
                        var loadedPresentation = JsonConvert.DeserializeObject<PresentationJson>(
                            System.IO.File.ReadAllText(path)
                        );

                        AddImportedPresentation(loadedPresentation.ToNiceObject(), true);
                    }
                }
            );
        }

        /// <summary>
        /// Writes the active presentation as "&lt;name&gt;.json" in the chosen folder and remembers
        /// that folder. A cancel writes nothing.
        /// </summary>
        public void ExportPresentationAsFileWithFileBrowser()
        {
            UploadManager.Instance
               .OpenFolderInFileBrowser(
                   (cancelled, path) =>
                   {
                       if(!cancelled)
                       {
                           SavePresentationToPath(CurrentActive, System.IO.Path.Combine(path, CurrentActive.Name + ".json"));
                           UploadManager.Instance.SaveLastUsedPath(path);
                       }
                   }
               );
        }

        ////

        [UsedImplicitly]
        public void Update()
        {
            // No input is handled until scene initialization has finished.
            if(!Startup.SceneInitBase.InitializationFinished) return;
            
            var currentSelected = EventSystem.current?.currentSelectedGameObject;
            // Slide keys are ignored while a text field has focus, so arrow, Home and End keys
            // edit the text instead.
            if (currentSelected != null
                && (currentSelected.HasComponent<InputField>()
                    || currentSelected.HasComponent<TMP_InputField>()))
            {
                return;
            }

            // The lightbox keeps these keys while it is open.
            if(LightboxModal.IsLightboxOpen) return;
            
            if(IsPresentationMode())
            {
                // Each key acts on release, so holding a key steps only once.
                if(Input.GetKeyUp(KeyCode.Home))
                {
                    ActivateFirstSlide();
                }

                if(Input.GetKeyUp(KeyCode.LeftArrow))
                {
                    ActivatePreviousSlide();
                }

                if(Input.GetKeyUp(KeyCode.RightArrow))
                {
                    ActivateNextSlide();
                }

                if(Input.GetKeyUp(KeyCode.End))
                {
                    ActivateLastSlide();
                }
            }
        }
    }
}
