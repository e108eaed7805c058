/*
 * Keeps a list of raw well paths, filled either one at a time from cloud content or all at once
 * from an XYZ collection source. GetWellpathFromCloud downloads each matching file of a content
 * item and reports each parsed path through OnWellpathLoaded, and the getters read from the same
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.Wellpath;
using Newtonsoft.Json;
using UnityEngine;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO;
using Dorvorio.IO.Wellpath;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Core.Managers.ContentManagers
{
    public class WellpathManager : IWellpathManager
    {
	    public Action<IWellpathRaw> OnWellpathLoaded { get; set; }

	    private IWellpathCollectionIo _ioWellpathCollection;
	    /// <summary>
	    /// Replaced whole by LoadMultipleWellpathsFromFiles, which drops paths added earlier.
	    /// </summary>
	    private IList<IWellpathRaw> _wellpathsRaw;
    
	    public WellpathManager()
	    {
		    _wellpathsRaw = new List<IWellpathRaw>();
	    }
    
	    public void GetWellpathFromCloud(Guid id)
	    {
		    SessionManager.Instance.WebClient.GetContent(id, (req, res) =>
		    {
			    if (res is {IsSuccess: true})
			    {
				    var resultModel = JsonConvert.DeserializeObject<GetSingleContentModel>(res.DataAsText);
				    if (resultModel.success)
				    {
					    foreach (var file in resultModel.result.files)
					    {
						    // Every file whose name contains the upload name is fetched, so one
						    // content item can raise OnWellpathLoaded several times; failed
						    // downloads and an unsuccessful result model are ignored without
						    // logging.
						    if (file.fileName.Contains(FileNameConstants.WellpathUploadName))
						    {
							    SessionManager.Instance.WebClient.GetContentFromUrl(file.url, (req2, res2) =>
							    {
								    if (res2 is {IsSuccess: true})
								    {
									    var wellpath = LoadWellpathRawFromText(res2.DataAsText);
									    OnWellpathLoaded?.Invoke(wellpath);
								    }
							    });
						    }
					    }
				    }
			    }
			    else
			    {
				    Debug.LogError(res.FormatMessage());
			    }
		    });
	    }
    
	    public IWellpathRaw LoadWellpathRawFromText(string source)
	    {
		    var io = new WellpathIoPetrelDev();

		    var wellpath = WellpathRaw.NoneExisting;
		    // Parsed with the Petrel loader and appended, so cloud paths accumulate.
		    wellpath = io.LoadFromStream(source);
		    _wellpathsRaw.Add(wellpath);
		    return wellpath;
	    }
    
	    public void LoadMultipleWellpathsFromFiles(string source)
	    {
		    _ioWellpathCollection = DataManagerIoFactory.GetWellpathCollectionIo(DataFormat.Xyz);
		    _wellpathsRaw = _ioWellpathCollection.Load(source);
	    }
    
	    public IList<IWellpathRaw> GetAllWellpaths()
	    {
		    return _wellpathsRaw;
	    }
    
	    public IWellpathRaw GetWellpath(string name)
	    {
		    // Exact match on Wellbore; returns null when no path has that name.
		    return _wellpathsRaw.FirstOrDefault(x => x.Wellbore == name);
	    }
    }
}
