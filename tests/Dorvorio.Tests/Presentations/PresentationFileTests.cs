/*
 * Tests PresentationManager's file round trips against the signed-in test server. A presentation
 * is activated, exported to a JSON file and imported twice from it; slides are exported as PNG
 * images; and an ImageReference uploads an image and then loads it as a sprite. Each file-browser
 * call happens inside a SaveDialog scope: one built from an empty string gives the Target folder
 * where output is expected, and one built from the exported path is in scope during the imports.
 * All results arrive later, so each one is awaited with RunFramesUntil.
 */
using System;
using System.IO;
using System.Linq;
using Dorvorio.Core.AuditInfo;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Pres.Presentations;
using Dorvorio.Tests.Api;
using Dorvorio.Tests.Excel;
using Xunit;

namespace Dorvorio.Tests.Presentations
{
    /// <summary>
    /// A presentation written to a file and read back, its slides written as images, and an image attached to a
    /// slide, through PresentationManager and the slide's image reference.
    /// </summary>
    [Collection(SignedInSession.Name)]
    public class PresentationFileTests
    {
        private readonly ApiServerFixture _server;

        public PresentationFileTests(ApiServerFixture server) => _server = server;

        [Fact]
        public void AnExportedPresentationFileImportsBackWithItsSlides()
        {
            SignedInSession.SignIn(_server);
            var presentations = PresentationManager.Instance;
            // Slide numbers start at 1, in the order of the names.
            var slides = new[] { "Overview", "Wells" }.Select((n, i) => new Slide(new Slide.State { Name = n, SlideNumber = i + 1, AuditInfo = AuditInfoUtils.GetCurrent() }));
            presentations.ActivatePresentation(Presentation.Load(Guid.NewGuid(), AuditInfoUtils.GetCurrent(), "Q4 review", slides.ToArray()));

            string file;
            using (var folder = new SaveDialog(string.Empty))
            {
                presentations.ExportPresentationAsFileWithFileBrowser();
                // The exported file is named after the presentation with .json added.
                file = Path.Combine(folder.Target, "Q4 review.json");
                Assert.True(ApiServerFixture.RunFramesUntil(() => File.Exists(file)), "the chosen folder gets <name>.json");
                using (new SaveDialog(file))
                {
                    presentations.ImportPresentationWithFileBrowser();
                    // Waits until the imported presentation appears by name in the manager's list.
                    Assert.True(ApiServerFixture.RunFramesUntil(() => presentations.GetAll().Any(p => p.Name == "Q4 review")));
                    // Imported again, it replaces the one in the list (the same content).
                    var first = presentations.CurrentActive;
                    presentations.ImportPresentationWithFileBrowser();
                    // A second import of the same file makes a new active presentation object, so
                    // the reference in CurrentActive changes.
                    Assert.True(ApiServerFixture.RunFramesUntil(() => presentations.CurrentActive != first));
                }
            }

            // Slides keep their names and their order through export and import.
            Assert.Equal(new[] { "Overview", "Wells" }, presentations.GetAll().Single(p => p.Name == "Q4 review").Slides.Select(s => s.Name));
        }

        [Fact]
        public void ExportAsImagesWritesAnImagePerSlide()
        {
            SignedInSession.SignIn(_server);
            var presentations = PresentationManager.Instance;
            // Named as a new slide is, after its creator and date ("ann@acme.test 12/14/2026").
            var audit = AuditInfoUtils.GetCurrent();
            var slides = Enumerable.Range(1, 3).Select(i => new Slide(new Slide.State
                { Name = audit.CreatedBy + " " + audit.DateCreated.ToShortDateString(), SlideNumber = i, AuditInfo = audit }) { Thumbnail = new UnityEngine.Texture2D(8, 6) });
            presentations.ActivatePresentation(Presentation.Load(Guid.NewGuid(), audit, "Images", slides.ToArray()));

            using var folder = new SaveDialog(string.Empty);
            presentations.ExportPresentationAsImagesWithFileBrowser();
            // A longer timeout is passed, since three images have to be written.
            Assert.True(ApiServerFixture.RunFramesUntil(() => Directory.GetFiles(folder.Target, "*.png").Length == 3, 20000), "one image per slide");
        }

        [Fact]
        public void AnImageAttachedToASlideGetsItsAddressAndShows()
        {
            SignedInSession.SignIn(_server);
            var image = new ImageReference(Guid.Empty);
            // A blank 40 by 30 texture encoded as PNG; its width is checked after the round trip.
            var png = new UnityEngine.Texture2D(40, 30).EncodeToPNG();
            image.UploadNewImage("slide.png", png, Guid.NewGuid());
            // The upload is done once the reference has a valid id, a URL is known, and loading
            // has finished.
            Assert.True(ApiServerFixture.RunFramesUntil(() => image.HasValidId && !string.IsNullOrEmpty(image.Url) && !image.IsLoading.Value), "the image's address");

            // Keeping the sprite loaded is what makes GetImage return a sprite in the wait below.
            image.SetKeepSpriteLoaded(true);
            Assert.True(ApiServerFixture.RunFramesUntil(() => image.GetImage() != null));
            // 40 is the width of the texture uploaded above.
            Assert.Equal(40, image.GetImage().texture.width);
        }
    }
}
