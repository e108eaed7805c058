/*
 * Wire form of a DataProvider, with the content id as a string. One constructor serves JSON, one
 * maps from the model, and ToNiceObject converts back.
 */
using System;
using Dorvorio.Shared.Models.Generic.DataSource;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.API.Content
{
    public class DataProviderDto
    {
        [JsonConstructor]
        public DataProviderDto(string contentType, string contentId, string name, string shortName, string homepageUrl, string logoUrl)
        {
            ContentType = contentType;
            ContentId = contentId;
            Name = name;
            ShortName = shortName;
            HomepageUrl = homepageUrl;
            LogoUrl = logoUrl;
        }

        public DataProviderDto(DataProvider dataProvider)
        {
            ContentType = dataProvider.ContentType;
            ContentId = dataProvider.ContentId.ToString();
            Name = dataProvider.Name;
            
            ShortName = dataProvider.ShortName;
            HomepageUrl = dataProvider.HomepageUrl;
            LogoUrl = dataProvider.LogoUrl;
        }
        
        /// <summary>
        /// ContentType is not passed to the model, so only what the DataProvider constructor takes
        /// survives the round trip. ContentId must be GUID text, or Guid.Parse throws.
        /// </summary>
        public DataProvider ToNiceObject()
        {
            return new DataProvider(Guid.Parse(ContentId), Name, ShortName, HomepageUrl, LogoUrl);
        }
        public string ContentType { get; set; }
        public string ContentId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string HomepageUrl { get; set; }
        public string LogoUrl { get; set; }
    }
}
