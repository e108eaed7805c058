/*
 * Supplies well data for the app: it searches the cloud for wellbore metadata by reference id,
 * maps symbol ids to well sprites from the scene's prefab container, and strips technical suffixes
 * from well names. The font sprites are built when an instance's fields initialise and the sprite
 * set when its constructor runs, so an object named PrefabContainer carrying that component must
 * already exist in the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BestHTTP;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Pres.MonoBehaviours.Container;
using Dorvorio.Pres.Utils;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Models;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Core.Managers.ContentManagers
{
    public class WellManager : IWellsManager
    {
	    /// <summary>
	    /// Static, so each new WellManager replaces the sprite set for all instances.
	    /// </summary>
	    private static WellSymbolsContainer _newWellIcons;
	    /// <summary>
	    /// Initialised before the constructor body runs, finding the container by object name
	    /// rather than by type.
	    /// </summary>
	    private readonly FontSprites _fontSprites = MakeFontSprites();

	    public WellManager()
	    {
		    _newWellIcons = UnityEngine.Object.FindObjectOfType<PrefabContainer>().WellSymbolsContainer;
	    }

	    public void GetWellMetadataFromCloud(Guid id, Action<List<WellMetadata>> onLoaded, Action onFailed)
	    {
		    var searchParam = new SearchFilterDto(
			    new QueryParameterDto("and", "ContentType", "=", "WellboreData"),
			    new QueryParameterDto("and", "ReferenceContentId", "=", id)
		    );

		    SessionManager.Instance.WebClient.Search(searchParam, (request, response) =>
		    {
			    if (response.IsNonNullAndSuccess())
			    {
				    var result = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(response.DataAsText);
				    if (result != null && result.success)
				    {
					    // The result is parsed twice: first loosely to detect an empty array,
					    // which is reported through onFailed, then into WellMetadata objects. A
					    // null array skips the empty check.
					    var loadedMetaData = JsonConvert.DeserializeObject<object[]>(result.result.ToString());
					    if (loadedMetaData != null && loadedMetaData.Length <= 0)
					    {
						    Debug.Log("GetWellMetadataFromCloud: data-array is empty");
						    onFailed?.Invoke();
						    return;
					    }
					    
					    var metaData = JsonConvert.DeserializeObject<List<WellMetadata>>(result.result.ToString());
					    onLoaded.Invoke(metaData);
				    }
				    else
				    {
					    Debug.LogError("model not success?");
					    onFailed?.Invoke();
				    }
			    }
			    else
			    {
				    Debug.LogError(response.FormatMessage());
				    onFailed?.Invoke();
			    }
		    });
	    }

	    public Sprite WellSprite(int symbolId)
	    {
		    // Returns the first symbol with this id, or the fallback sprite when none matches.
		    var loadIcon = _newWellIcons.NewSymbols.FirstOrDefault(s => s.Id == symbolId);
		    if (loadIcon is not null)
		    {
			    return loadIcon.Symbol;
		    }

		    return _newWellIcons.Fallback;
	    }

	    private static FontSprites MakeFontSprites()
	    {
		    return new FontSprites(
			    GameObject.Find("PrefabContainer").GetComponent<PrefabContainer>().FontContainer.vGeoWlbFont,
			    pixelsPerUnit: 100f
		    );
	    }

	    /// <summary>
	    /// A name ending in a technical suffix (a last token T and a number) loses that token. For
	    /// example, "25/11-15 T2" becomes "25/11-15". Other names are kept whole.
	    /// </summary>
	    public string CleanTechnicalWellName(string wellName)
	    {
		    var cleanedName = wellName;

		    if (Regex.IsMatch(cleanedName, @"\sT\d+$"))
		    {
			    // Dropping the last whitespace-separated token removes the T suffix the pattern
			    // matched.
			    var substringList = cleanedName.Split().ToList();
			    substringList.RemoveAt(substringList.Count - 1);
			    cleanedName = string.Join(" ", substringList);
		    }

		    return cleanedName;
	    }
    }
}
