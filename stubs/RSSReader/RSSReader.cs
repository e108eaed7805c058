// Stand-in for ModernProgramming's RSSReader (RSS feed reader), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;

namespace ModernProgramming
{
    /// <summary>
    /// Reads the items of an RSS 2.0 feed fetched over HTTP (or from a local file path).
    /// </summary>
    public class RSSReader
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        private static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        private static readonly XNamespace Media = "http://search.yahoo.com/mrss/";
        private readonly string _url;
        private List<item> _items;

        /// <summary>
        /// Where feeds are fetched from: null for each feed's own address; a setting points it at a
        /// server on this machine, which is asked for "/&lt;host&gt;&lt;path and query&gt;" of the feed's address.
        /// </summary>
        public static string FeedServer;

        /// <summary>Creates the reader for the feed at <paramref name="url"/>.</summary>
        public RSSReader(string url)
        {
            _url = url;
        }

        /// <summary>One feed item.</summary>
        public class item
        {
            /// <summary>Title.</summary>
            public string title;
            /// <summary>Link to the article.</summary>
            public string link;
            /// <summary>Description (may hold HTML).</summary>
            public string description;
            /// <summary>Publication date as written in the feed.</summary>
            public string pubDate;
            /// <summary>Author (dc:creator or author), null when absent.</summary>
            public string creator;
            /// <summary>Image URL (media:content, media:thumbnail or an image enclosure), null when absent.</summary>
            public string imageUrl;
        }

        /// <summary>
        /// The feed's items, fetched on the first call. A feed that cannot be fetched or parsed
        /// gives no items (the reason goes to the error output).
        /// </summary>
        public List<item> GetRSSItems()
        {
            if (_items == null)
            {
                try
                {
                    _items = Parse(XDocument.Parse(Fetch()));
                }
                catch (Exception e) when (e is HttpRequestException || e is System.Xml.XmlException || e is System.IO.IOException || e is System.Threading.Tasks.TaskCanceledException)
                {
                    Console.Error.WriteLine("RSSReader: could not read " + _url + ": " + e.Message);
                    _items = new List<item>();
                }
            }
            return _items;
        }

        private string Fetch()
        {
            if (Uri.TryCreate(_url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                var from = FeedServer == null ? uri : new Uri(FeedServer.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery);
                return Client.GetStringAsync(from).GetAwaiter().GetResult();
            }
            return System.IO.File.ReadAllText(_url);
        }

        private static List<item> Parse(XDocument document)
        {
            return document.Descendants("item").Select(x => new item
            {
                title = (string)x.Element("title"),
                link = (string)x.Element("link"),
                description = (string)x.Element("description"),
                pubDate = (string)x.Element("pubDate"),
                creator = (string)x.Element(Dc + "creator") ?? (string)x.Element("author"),
                imageUrl = (string)x.Element(Media + "content")?.Attribute("url")
                           ?? (string)x.Element(Media + "thumbnail")?.Attribute("url")
                           ?? x.Elements("enclosure")
                               .Where(e => ((string)e.Attribute("type") ?? string.Empty).StartsWith("image", StringComparison.Ordinal))
                               .Select(e => (string)e.Attribute("url"))
                               .FirstOrDefault()
            }).ToList();
        }
    }
}
