/*
 * Contract for application areas: saving one to the cloud and reporting through a completion
 * delegate, deleting several by id, exporting company data to Excel from a template stream, and
 * exposing the area keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication;
using Dorvorio.Shared.Models.NOD.Applications;

namespace Dorvorio.Core.Managers.AppManagers
{
    /// <summary>
    /// Application areas: upload, delete, export and their keys.
    /// </summary>
    public interface IApplicationManager
    {
        void AddApplication(IApplicationArea area, ApplicationManager.OnSaveToCloudFinishedDelegate callback);
        void DeleteMultiple(List<Guid> ids, Action<bool, string> onFinished);
        void ExportCompanyInfoToExcel(Stream excelTemplate, ApaModel applicationData, Action<bool, string> onFinished);
        string[] GetApplicationAreaKeys { get; }
    }
}
