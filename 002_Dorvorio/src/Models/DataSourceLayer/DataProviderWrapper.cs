/*
 * Wraps a data provider, exposing its fields and fetching its logo as a texture. Both constructors
 * store the provider and then start a web request for LogoUrl through the session manager's web
 * client. Logo is set only inside that request's callback. Equality and hashing use ContentId
 * alone, so two wrappers of the same provider match in sets and dictionaries.
 */
using System;
using BestHTTP;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Generic;
using UnityEngine;
using DataProvider = Dorvorio.Shared.Models.Generic.DataSource.DataProvider;

namespace Dorvorio.Models.DataSourceLayer
{
    public class DataProviderWrapper : IEquatable<DataProviderWrapper>
    {
        public DataProvider DataProvider { get; private set; }
        public Guid ContentId => DataProvider.ContentId;
        public string Name => DataProvider.Name;
        public string ShortName => DataProvider.ShortName;
        public string HomepageUrl => DataProvider.HomepageUrl;
        public string LogoUrl => DataProvider.LogoUrl;
        public Texture2D Logo { get; private set; }

        public DataProviderWrapper(DataProvider dataProvider)
        {
            DataProvider = dataProvider;
            GetLogoFromLogoUrl();
        }
        public DataProviderWrapper(DataProviderDto dto)
        {
            DataProvider = dto.ToNiceObject();
            GetLogoFromLogoUrl();
        }

        /// <summary>
        /// Replaces only the wrapped provider; Logo is left as it was and no new fetch starts, even
        /// if LogoUrl changed.
        /// </summary>
        public void UpdateFromDto(DataProviderDto dto)
        {
            DataProvider = dto.ToNiceObject();
        }

        /// <summary>
        /// Skips the request when LogoUrl is null or empty. On a successful response the body is
        /// decoded to a texture. A decoding exception is logged and Logo stays unchanged, and a
        /// failed response is ignored.
        /// </summary>
        private void GetLogoFromLogoUrl()
        {
            if(!string.IsNullOrEmpty(LogoUrl)){
            AppManagers.SessionManager.Instance.WebClient.GetContentFromUrl(LogoUrl, (_, res) =>
             {
                 if (res.IsNonNullAndSuccess())
                 {
                     try
                     {
                         Logo = res.DataAsTexture2D;
                     }
                     catch (Exception e)
                     {
                         Debug.LogError(e);
                     }
                 }
             });
            }
        }

        public bool Equals(DataProviderWrapper other)
        {
            // A null other makes the nullable Guid null, which never equals a Guid, so null
            // returns false.
            return ContentId.Equals(other?.ContentId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((DataProviderWrapper)obj);
        }

        public override int GetHashCode()
        {
            return ContentId.GetHashCode();
        }
    }
}
