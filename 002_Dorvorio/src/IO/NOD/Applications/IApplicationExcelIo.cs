using System;
using System.Collections.Generic;
using System.IO;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas;
using Dorvorio.Shared.Models.NOD.Applications;

namespace Dorvorio.IO.NOD.Applications
{
    /// <summary>
    /// Reads and writes licence applications in the application Excel template. Each
    /// implementation supports only some of the operations; the others throw
    /// NotSupportedException.
    /// </summary>
    public interface IApplicationExcelIo
    {
        /// <summary>
        /// Writes the application area and its prospect resources into excelTemplate and saves the
        /// result at outputPath.
        /// </summary>
        void ExportAsExcelFileStream(string outputPath, Stream excelTemplate, IApplicationArea area, List<ProspectRowData> resources) => throw new NotSupportedException(GetType().Name + " does not export applications.");

        /// <summary>
        /// Writes the applicants' company information into excelTemplate and saves the result at
        /// outputPath.
        /// </summary>
        void ExportCompanyInformationExcelFileStream(string outputPath, Stream excelTemplate, ApaModel applicationData) => throw new NotSupportedException(GetType().Name + " does not export company information.");

        /// <summary>
        /// Reads an application from the bytes of a filled-in template.
        /// </summary>
        ApplicationAreaExcelDto ImportApplication(byte[] source) => throw new NotSupportedException(GetType().Name + " does not import applications.");
    }
}
