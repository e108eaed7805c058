/*
 * Contract for prospects: saving a new one or replacing one by id with a completion delegate,
 * deleting several, exporting one to Excel from a template, fetching one by id from the cloud, and
 * turning one prospect or a list of them into GeoJSON features for drawing, plus two sets of keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dorvorio.Shared.Models.NOD.Prospect;
using GeoJSON.Net.Feature;

namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// Prospects: upload, update, delete, export, and their keys.
    /// </summary>
    public interface IProspectManager
    {
        void AddProspect(INpdProspect newProspect, ProspectManager.OnSaveToCloudFinishedDelegate callback);
        void DeleteMultiple(List<Guid> ids, Action<bool, string> onFinished);
        void ExportToExcel(Stream excelTemplate, string fileName, INpdProspect prospect, Action<bool, string> onFinished);
        Feature GetDrawingData(INpdProspect prospect);
        List<Feature> GetDrawingData(List<INpdProspect> prospects);
        void GetNpdProspectRawFromCloud(Guid id, Action<INpdProspect, bool> onLoaded);
        string[] GetProspectAutoMapKeys { get; }
        string[] GetProspectKeys { get; }
        void UpdateProspect(Guid idToReplace, INpdProspect newProspectData, ProspectManager.OnSaveToCloudFinishedDelegate callback);
    }
}
