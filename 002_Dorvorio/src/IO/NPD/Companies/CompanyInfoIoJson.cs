using System;
using System.Collections.Generic;
using System.IO;
using Dorvorio.Models.NPD.Companies;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.IO.NPD.Companies
{
    /// <summary>
    /// Deserialises the whole file in one call. Any error leaves the list empty, with no partial
    /// result.
    /// </summary>
    public class CompanyInfoIoJson : ICompanyInfoIo
    {
        public IList<ICompanyInfo> Load(string source)
        {
            IList<ICompanyInfo> companyInfoRetrieved = new List<ICompanyInfo>();

            try
            {
                //This is because the return type of DeserializeObject is a list of ICompanyInfo, that does not really work
                //We have to convert from List<CompanyInfo> to List<ICompanyInfo>
                companyInfoRetrieved =
                    new List<ICompanyInfo>(
                    JsonConvert.DeserializeObject<List<CompanyInfo>>(File.ReadAllText(source))
                    );
            }
            catch (DirectoryNotFoundException ex)
            {
                Console.WriteLine("Error reading CompanyReserves Json file: " + ex.Message);
            }
            catch (FileNotFoundException ex)
            {
                Console.WriteLine("Error reading CompanyReserves Json file: " + ex.Message);
            }
            catch (Exception ex)
            {
                // Despite its wording, this message holds no line number, only the exception text.
                Console.WriteLine("Error reading CompanyReserves Jon file at line " + ex.Message + " : ");
            }

            return companyInfoRetrieved;
        }
    }
}
