/*
 * Stands up a small HTTP server on a loopback port and points the static RSSReader.FeedServer at
 * it. It then checks what NewsFeedManager builds from the one feed that server answers: item
 * order, the publisher line, plain-text descriptions, links, and switching the source off and on.
 * Every other path gets a 404 with an empty body, so feeds that are not served yield nothing.
 * FeedServer is shared static state, so a finally block resets it.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Dorvorio.Core.NewsFeed;
using ModernProgramming;
using Xunit;

namespace Dorvorio.Tests.NewsFeed
{
    /// <summary>
    /// The news feed panel's items: NewsFeedManager reading its feeds, served on this machine (the RSS reader's
    /// feed server setting); feeds not served give no items.
    /// </summary>
    public class NewsFeedManagerTests
    {
        /// <summary>
        /// Two items in oldest-first order. Only the second has a dc:creator. Its description is
        /// HTML escaped inside XML, so after XML decoding it still holds p and b tags.
        /// </summary>
        private const string Feed = @"<rss version=""2.0"" xmlns:dc=""http://purl.org/dc/elements/1.1/""><channel><title>News</title>
<item><title>Older</title><link>http://example.test/1</link><description>Permit granted</description><pubDate>Mon, 02 Feb 2026 10:00:00 GMT</pubDate></item>
<item><title>Newer</title><link>http://example.test/2</link><description>&lt;p&gt;Discovery &lt;b&gt;near&lt;/b&gt; Troll&lt;/p&gt;</description><pubDate>Tue, 03 Mar 2026 10:00:00 GMT</pubDate><dc:creator>Kari</dc:creator></item>
</channel></rss>";

        [Fact]
        public void ItemsOfAFeedAreListedNewestFirstWithTheirPublisherAndPlainText()
        {
            // A free port of this machine for the feed server.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var ctx = await listener.GetContextAsync();
                    // The feed's own address arrives as the request path, so feed requests are
                    // redirected to this server. Only this one path is answered with Feed.
                    var served = ctx.Request.Url.AbsolutePath == "/www.sodir.no/en/whats-new/news/rss/general-news/";
                    ctx.Response.StatusCode = served ? 200 : 404;
                    var body = Encoding.UTF8.GetBytes(served ? Feed : string.Empty);
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });

            // From here on, the RSS reader sends its feed requests to the local server.
            RSSReader.FeedServer = $"http://127.0.0.1:{port}/";
            try
            {
                var manager = new NewsFeedManager();
                var items = manager.GetAllNewsItems();
                // The newer item is second in the XML but first here, so items are sorted by
                // publication date, newest first.
                Assert.Equal(new[] { "Newer", "Older" }, items.Select(i => i.title));
                // An item with a creator names it in the publisher line; the other item has only
                // the source part.
                Assert.Equal("Published by Kari for Norwegian Offshore Directorate", items[0].publishedBy);
                Assert.Equal("Published for Norwegian Offshore Directorate", items[1].publishedBy);
                // The escaped markup is decoded and its tags dropped, leaving only the text.
                Assert.Equal("Discovery near Troll", items[0].contentDescription);
                Assert.Equal("http://example.test/2", items[0].link);
                // Switching the source off empties the list, and switching it on again brings both
                // items back.
                Assert.Empty(manager.ToggleFeedSource("sodir", false));
                Assert.Equal(2, manager.ToggleFeedSource("sodir", true).Count);
            }
            finally
            {
                // Clears the static setting so later tests do not send requests to this server
                // after it is disposed.
                RSSReader.FeedServer = null;
            }
        }
    }
}
