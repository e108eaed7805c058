/*
 * Keeps company records, per-company reserve lists and company info records in memory, each
 * dictionary keyed by a company name string. Every load method picks its reader from the file's
 * extension through DataManagerIoFactory and keeps that IO object in a field. The save methods
 * reuse those objects, so SaveCompanyData needs LoadCompaniesFromFile to have run first and
 * SaveCompanyInfoData needs LoadCompanyInfo first. Reports turn reserve records into rows that map
 * attribute names to string values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorvorio.Core.Common;
using Dorvorio.Core.Utils;
using Dorvorio.IO;
using Dorvorio.IO.NPD.Companies;
using Dorvorio.IO.utils;
using Dorvorio.Models.NPD.Companies;
using UnityEngine;
using Attribute = Dorvorio.Core.Common.Attribute;

namespace Dorvorio.Core.Managers.ContentManagers
{
    public class CompanyManager : ICompanyManager
    {
        /// <summary>
        /// Set by the matching load method and reused by the matching save method, so it holds
        /// whichever reader the last loaded file's extension selected.
        /// </summary>
        private ICompanyIo _ioCompany;
        private ICompanyReservesIo _ioCompanyReserves;
        private ICompanyInfoIo _ioCompanyInfo;

        // Attributes available at the company level
        public string[] AvailableCompanyProperties { get; } =
        {
            "CompanyLongName", "CompanyOrgNr", "CompanyShortName"
        };

        // Attributes available at the company reserves level
        public string[] AvailableCompanyReservesProperties { get; } =
        {
            "CompanyName", "FieldName",
            "RemainingOil", "RemainingGas", "RemainingNgl",
            "RemainingCondensate", "RemainingOilEquivalents",
            "OfficialEstimationDate",
            "CompanyShare"
        };

        /// <summary>
        /// Attribute names offered at the company info level.
        /// </summary>
        public string[] AvailableCompanyInfoProperties { get; } =
        {
            "CompanyName",
            "Url",
            "History"
        };

        // Data
        private readonly Dictionary<string, ICompany> _dictCompanies;
        /// <summary>
        /// Reserve records grouped per company name, kept in the order they were read.
        /// </summary>
        private readonly Dictionary<string, IList<ICompanyReserve>> _dictCompanyReserves;
        private readonly Dictionary<string, ICompanyInfo> _dictCompanyInfo;

        // helpers
        private bool _isDataLoaded;

        /// <summary>
        /// All three dictionaries start empty, so lookups and reports work before any load and
        /// simply return placeholders or empty results.
        /// </summary>
        public CompanyManager()
        {
            _dictCompanies = new Dictionary<string, ICompany>();
            _dictCompanyReserves = new Dictionary<string, IList<ICompanyReserve>>();
            _dictCompanyInfo = new Dictionary<string, ICompanyInfo>();
            _isDataLoaded = false;
        }


        public void LoadCompaniesFromFile(string source)
        {
            // The file extension alone decides the format, so a mislabelled file is read with the
            // wrong reader.
            _ioCompany = DataManagerIoFactory.GetCompanyIo(DataFormatUtils.GetDataFormatFromFileExtension(source));
            var fis = new StreamReader(source);
            // Records are keyed by CompanyLongName, so a later record with the same long name
            // replaces an earlier one.
            foreach (var discovery in _ioCompany.Load(fis))
                _dictCompanies[discovery.CompanyLongName] = discovery;

            _isDataLoaded = true;
        }

        public void LoadCompanyReserves(string source)
        {
            _ioCompanyReserves =
                DataManagerIoFactory.GetCompanyReservesIo(DataFormatUtils.GetDataFormatFromFileExtension(source));
            // A repeated load appends to the existing per-company lists rather than replacing
            // them, so loading the same file twice duplicates every reserve record.
            foreach (var c in _ioCompanyReserves.Load(source))
            {
                IList<ICompanyReserve> list = null;
                if (_dictCompanyReserves.TryGetValue(c.CompanyName, out list))
                    list.Add(c);
                else
                {
                    IList<ICompanyReserve> newList = new List<ICompanyReserve>();
                    newList.Add(c);
                    _dictCompanyReserves[c.CompanyName] = newList;
                }
            }
        }

        public void LoadCompanyInfo(string source)
        {
            _ioCompanyInfo = DataManagerIoFactory.GetCompanyInfoIo(DataFormatUtils.GetDataFormatFromFileExtension(source));
            // Keyed by CompanyLongName like the company dictionary, and a duplicate name keeps the
            // last record read.
            foreach (var c in _ioCompanyInfo.Load(source))
                _dictCompanyInfo[c.CompanyLongName] = c;
        }

        public void LoadAllCompanyData(string companySource, string companyReservesSource, string companyInfoSource)
        {
            // Each call sets its own IO field, so after this both save methods have a writer to
            // use.
            LoadCompaniesFromFile(companySource);
            LoadCompanyReserves(companyReservesSource);
            LoadCompanyInfo(companyInfoSource);
        }

        public void SaveCompanyData(string destination)
        {
            _ioCompany.Save(destination, GetAllCompanies());
        }

        public void SaveCompanyInfoData(string destination)
        {
            _ioCompanyInfo.Save(destination, GetAllCompanyInfos());
        }

        public void AddCompany(ICompany company)
        {
            // Overwrites any company already stored under the same long name.
            _dictCompanies[company.CompanyLongName] = company;
        }

        public void AddCompanyInfo(ICompanyInfo compInfo)
        {
            _dictCompanyInfo[compInfo.CompanyLongName] = compInfo;
        }

        public int GetNumberOfCompanies()
        {
            return _dictCompanies.Count;
        }


        public ICompany GetCompany(string companyName)
        {
            // Returns a new empty Company instead of null when the name is blank or unknown, so
            // callers always get an object back.
            return StringExtensions.IsNullOrWhiteSpace(companyName) || !_dictCompanies.ContainsKey(companyName) ? 
                new Company() : _dictCompanies[companyName];
        }


        public ICompanyInfo GetCompanyInfo(string companyName)
        {
            // The name must not be null, because Dictionary.ContainsKey throws on a null key. For
            // a key that is present, the FirstOrDefault scan returns the same value the indexer
            // would.
            return _dictCompanyInfo.ContainsKey(companyName) ?
                _dictCompanyInfo.FirstOrDefault(x => x.Key.Equals(companyName)).Value : 
                new CompanyInfo();
        }


        public List<ICompany> GetAllCompanies()
        {
            // Returns a new list, so callers can change it without touching the stored dictionary.
            return _dictCompanies.Values.ToList();
        }

        public List<ICompanyInfo> GetAllCompanyInfos()
        {
            return _dictCompanyInfo.Values.ToList();
        }


        public List<ICompanyReserve> GetCompanyReserves(string company)
        {
            // Uses case-sensitive ordinal Equals and flattens the matching list into a new one. An
            // unknown or null name gives an empty list.
            return _dictCompanyReserves
                .Where(x => x.Key.Equals(company))
                .SelectMany(x => x.Value)
                .ToList();
        }


        public IReport GetCompanyReservesReport(string companyName, string[] forFieldReservesAttributes)
        {
            var companyReserves = GetCompanyReserves(companyName);
            // Produces one row per reserve record. For example, attributes
            // {"FieldName","RemainingOil"} with two records for the company give two rows, each
            // holding those two keys.
            IReport rep = new Report(companyReserves.Count);

            foreach (var fr in companyReserves)
            {
                IDictionary<string, string> forAttributes = new Dictionary<string, string>();

                foreach (var attrib in forFieldReservesAttributes)
                {
                    // An attribute name the switch does not list is skipped, so that row has no
                    // entry for it. A repeated name writes the same key twice and keeps one value.
                    switch (attrib)
                    {
                        case "CompanyName":
                            forAttributes[attrib] = fr.CompanyName;
                            break;
                        case "FieldName":
                            forAttributes[attrib] = fr.FieldName;
                            break;
                        case "RemainingOil":
                            forAttributes[attrib] = fr.RemainingOil.ToString();
                            break;
                        case "RemainingGas":
                            forAttributes[attrib] = fr.RemainingGas.ToString();
                            break;
                        case "RemainingNgl":
                            forAttributes[attrib] = fr.RemainingNgl.ToString();
                            break;
                        case "RemainingCondensate":
                            forAttributes[attrib] = fr.RemainingCondensate.ToString();
                            break;
                        case "RemainingOilEquivalents":
                            forAttributes[attrib] = fr.RemainingOilEquiv.ToString();
                            break;
                        case "OfficialEstimationDate":
                            forAttributes[attrib] = fr.OfficialEstimationDate.ToString();
                            break;
                        case "CompanyShare":
                            forAttributes[attrib] = fr.CompanyShare.ToString();
                            break;
                    }
                }

                rep.AddRow(forAttributes);
            }

            return rep;
        }


        public IReport GetCompanyReservesReport(string[] fieldNames, string[] forFieldReservesAttributes)
        {
            // Each entry in fieldNames is passed as the name argument of the single-name overload,
            // and all of its rows are copied in order.
            IReport rep = new Report(fieldNames.Length);
            foreach (var fieldName in fieldNames)
                foreach (var cr in GetCompanyReservesReport(fieldName, forFieldReservesAttributes))
                    rep.AddRow(cr);

            return rep;
        }
    }
}
