using System;

namespace Dorvorio.Shared.Models.Generic.DataSource
{
    /// <summary>
    /// The company or body a data set comes from, with its links for attribution.
    /// </summary>
    public class DataProvider
    {
        /// <summary>
        /// A provider with an empty id and no names or links.
        /// </summary>
        public static DataProvider Empty => new DataProvider(Guid.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

        public DataProvider(Guid contentId, string name, string shortName, string homepageUrl, string logoUrl)
        {
            ContentId = contentId;
            Name = name;
            ShortName = shortName;
            HomepageUrl = homepageUrl;
            LogoUrl = logoUrl;
        }

        public string ContentType => "DataProvider";
        public Guid ContentId { get; }
        public string Name { get; }
        public string ShortName { get; }
        public string HomepageUrl { get; }
        public string LogoUrl { get; }
    }
}
