/*
 * Maps a DataFormat value to a new IO object for one kind of data: wells, fields, well paths,
 * licences, companies or logs. Each static Get method switches on the format and constructs a
 * fresh implementation for each case it supports. Any other format throws the ArgumentException
 * built by BadDataSourceException. Callers hold only the returned interface, so the concrete class
 * behind a format can change here without touching them. The class keeps no state, so the methods
 * can be called in any order, and WellpathCollectionIoPetrelAscii calls GetWellpathIo itself to
 * get its per-file reader.
 */
using System;
using Dorvorio.IO.LAS;
using Dorvorio.IO.WKT;
using Dorvorio.IO.NPD.Companies;
using Dorvorio.IO.NPD.Fields;
using Dorvorio.IO.NPD.Licences;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.IO.NPD.Welltops;
using Dorvorio.IO.NPD.Wells;
using Dorvorio.IO.Wellpath;
using Dorvorio.Shared.Models.NOD.Applications;

namespace Dorvorio.IO
{
    /// <summary>
    /// Holds no fields, and each method is a plain lookup from format to implementation. A new data
    /// kind is added as one more method with its supported cases and the same throwing default.
    /// </summary>
    public class DataManagerIoFactory
    {
        /// <summary>
        /// Private, so the factory cannot be instantiated and all access goes through the static
        /// methods.
        /// </summary>
        private DataManagerIoFactory()
        {
        }

        #region Wells

        /// <summary>
        /// Exploration wells accept Csv or Json; any other format throws ArgumentException.
        /// </summary>
        public static IWellInfoIo GetExplorationWellInfoIo(DataFormat dataFormat)
        {
            // Every call constructs a new object, so two calls never return the same instance.
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new WellInfoIoNpdCsvExploration();
                case DataFormat.Json:
                    return new WellInfoIoJson();
                default:
                    // The default covers every DataFormat value not listed above, including any
                    // value added to the enum later. Such a format fails here until a case is
                    // written for it.
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Development wells share the Json reader with the other well kinds; only the Csv
        /// reader differs.
        /// </summary>
        public static IWellInfoIo GetDevelopmentWellInfoIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new WellInfoIoDevelopmentCsv();
                case DataFormat.Json:
                    return new WellInfoIoJson();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Other wells follow the same Csv or Json rule as exploration and development wells.
        /// </summary>
        public static IWellInfoIo GetOtherWellInfoIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new WellInfoIoOtherCsv();
                case DataFormat.Json:
                    return new WellInfoIoJson();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Only Csv is accepted for well history; every other format throws.
        /// </summary>
        public static IWellHistoryIo GetWellHistoryIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new WellHistoryIoCvsFile();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Well tops are read from Csv only.
        /// </summary>
        public static IWelltopsIO GetWelltopsIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new WelltopsIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Returns a WellboreCorePhotoIoCsvFile behind IWellCorePhotoIo, and Csv is the only
        /// accepted format.
        /// </summary>
        public static IWellCorePhotoIo GetWellboreCorePhotoIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new WellboreCorePhotoIoCsvFile();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Csv only, like the core-photo reader above, with WellboreCoreIoCsvFile as the
        /// implementation.
        /// </summary>
        public static IWellboreCoreIo GetWellboreCoreIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new WellboreCoreIoCsvFile();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Every reader in this Fields region accepts Csv only, and none has a Json case.
        /// </summary>
        public static IFieldIo GetFieldIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new FieldIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// A field outline is served by FieldAreaIoCsv, the type behind IFieldAreaIo.
        /// </summary>
        public static IFieldAreaIo GetFieldOutlineIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new FieldAreaIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Csv gives FieldActivityStatusIoCsv, and every other format throws.
        /// </summary>
        public static IFieldActivityStatusIo GetFieldActivityStatusIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new FieldActivityStatusIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Csv gives FieldLicenseeIoCsv, and every other format throws.
        /// </summary>
        public static IFieldLicenseeIo GetFieldLicenseeIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new FieldLicenseeIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Csv gives FieldReservesIoCsv, and every other format throws.
        /// </summary>
        public static IFieldReservesIo GetFieldReservesIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new FieldReservesIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Yearly production is returned through the general IFieldProductionIo interface.
        /// </summary>
        public static IFieldProductionIo GetFieldProductionYearlyIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new FieldProductionYearlyIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Yearly and expected investments share IFieldInvestmentIo, so which reader the caller
        /// gets depends on the method called, not on the format.
        /// </summary>
        public static IFieldInvestmentIo GetFieldInvestmentYearlyIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new FieldInvestmentsYearlyIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Returns FieldInvestmentsExpectedIoCsv, which a caller holding only IFieldInvestmentIo
        /// cannot tell apart from the yearly reader by its type.
        /// </summary>
        public static IFieldInvestmentIo GetFieldInvestmentExpectedIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new FieldInvestmentsExpectedIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Csv gives FieldTaxBalanceIoCsv, and every other format throws.
        /// </summary>
        public static IFieldTaxBalanceIo GetFieldTaxBalanceIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new FieldTaxBalanceIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Csv gives FieldDescriptionIoCsv, and every other format throws.
        /// </summary>
        public static IFieldDescriptionIo GetFieldDescriptionIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new FieldDescriptionIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        #endregion

        #region Wellpaths

        /// <summary>
        /// Well paths are read only from Petrel ASCII XYZ text exports (Xyz).
        /// </summary>
        public static IWellpathIo GetWellpathIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Xyz:
                    return new WellpathIoPetrelDev();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Xyz gives the collection loader, whose constructor calls GetWellpathIo(Xyz) for its
        /// per-file reader. A change to that case therefore also changes how every collection reads
        /// its files.
        /// </summary>
        public static IWellpathCollectionIo GetWellpathCollectionIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Xyz:
                    return new WellpathCollectionIoPetrelAscii();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        #endregion

        #region Licences

        /// <summary>
        /// Licences accept Csv or Json.
        /// </summary>
        public static ILicenceIo GetLicenceIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new LicenceIoCsv();
                case DataFormat.Json:
                    return new LicenceIoJson();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Current licensees are Csv only, although licences themselves also accept Json.
        /// </summary>
        public static ILicenceLicenceeIo GetCurrentLicenceLicenseeIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new CurrentLicenceLicenseeIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Licence areas accept the same two formats as GetLicenceIo, each with its own area class.
        /// </summary>
        public static ILicenceAreaIo GetLicenceAreaIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new LicenceAreaIoCsv();
                case DataFormat.Json:
                    return new LicenceAreaIoJson();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Licence tasks are Csv only.
        /// </summary>
        public static ILicenceTaskIo GetLicenceTaskIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new LicenceTaskIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Json only, served by ApplicationAreaIoJsonNet. Csv throws here even though every other
        /// reader in this Licences region accepts it.
        /// </summary>
        public static IApplicationAreaIo GetApaApplicationAreaIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Json:
                    return new ApplicationAreaIoJsonNet();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        #endregion

        #region Companies

        /// <summary>
        /// Companies are read from Csv only.
        /// </summary>
        public static ICompanyIo GetCompanyIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new CompanyIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Company reserves are read from Csv only.
        /// </summary>
        public static ICompanyReservesIo GetCompanyReservesIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Csv:
                    return new CompanyReservesIoCsv();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        /// <summary>
        /// Company info is read only from Json, while the other company readers take only Csv.
        /// </summary>
        public static ICompanyInfoIo GetCompanyInfoIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Json:
                    return new CompanyInfoIoJson();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        #endregion

        #region LAS

        /// <summary>
        /// Logs use the Dev format only, for both single files and collections.
        /// </summary>
        public static ILogIo GetLasIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Dev:
                    return new LogIoDev();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        public static ILasCollectionIo GetLasCollectionIo(DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case DataFormat.Dev:
                    return new LasCollectionIoDev();
                default:
                    throw BadDataSourceException(dataFormat);
            }
        }

        #endregion

        /// <summary>
        /// Returns the exception rather than throwing it, so each default branch can write "throw
        /// BadDataSourceException(...)". The compiler then sees that branch end the method, and no
        /// return is needed after the switch.
        /// </summary>
        private static Exception BadDataSourceException(DataFormat dataFormat)
        {
            // The enum value is concatenated by its name. For example, passing DataFormat.Xyz to
            // GetFieldIo gives a message ending "Format: Xyz.".
            return new ArgumentException("Unknown or invalid data source format provided. Format: " + dataFormat + ".");
        }
    }
}
