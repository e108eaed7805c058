/*
 * Fetches the ownership records of type Licensees that reference a given map object and passes
 * them to a callback as AssetOwnership objects. Each call sends one search. The callback receives
 * the converted array with true, or null with false when the response is not successful or cannot
 * be parsed.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Models.API.Filter;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.Ownership;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.Internal;
using Newtonsoft.Json;

namespace Dorvorio.Core.Managers.ContentManagers
{
    public class LicenseeManager : ILicenseeManager
    {
        public void GetLicenseesForMapObject(MapObject mapObject, Action<AssetOwnership[], bool> onFinished)
        {
            // Both conditions must hold: content type Licensees and a ReferenceContentId equal to
            // the map object's ContentId.
            SearchFilterDto searchFilter = new SearchFilterDto(new QueryParameterDto[]
            {
                new QueryParameterDto("and", "ContentType", "=",
                    ContentTypeConstants.Licensees),
                new QueryParameterDto("and", "ReferenceContentId", "=",
                    mapObject.ContentId),
            });

            SessionManager.Instance.WebClient.Search(searchFilter, (req, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    try
                    {
                        var returnModel = JsonConvert.DeserializeObject<GetOwnershipForContentModel>(res.DataAsText);
                        var ownershipDtos = returnModel.result;
                        // The output array matches the result array in length and order; an empty
                        // result gives an empty array with true.
                        AssetOwnership[] arr = new AssetOwnership[ownershipDtos.Length];

                        // Convert
                        for (int i = 0; i < ownershipDtos.Length; i++)
                        {
                            AssetOwnership ownership = ownershipDtos[i].ToNiceObject();
                            arr[i] = ownership;
                        }

                        // Because this call sits inside the try, an exception thrown by the
                        // callback is caught below, and the callback is then called again with
                        // null and false.
                        onFinished?.Invoke(arr, true);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"GetProductionProfilesForMapObject failed parsing. {ex}");
                        onFinished?.Invoke(null, false);
                    }
                }
                else
                {
                    Debug.LogError($"GetProductionProfilesForMapObject failed. {res.FormatMessage()}");
                    onFinished?.Invoke(null, false);
                }
            });
        }
    }
}
