/*
 * Downloads a fixed set of wellbore tables from the fact-pages report server into a fixed local
 * folder, in one format per call. The constructor builds the URL template, takes the IP address of
 * the last IPv4 found on an up wireless interface, and groups the table names. Download walks each
 * group and each table, saving one file per table. Main runs this once for csv.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Dorvorio.IO.Update {
    public class NpdData {
        /// <summary>
        /// Files are written as this folder plus the table name, so the folder must end with a
        /// separator; nothing in this class creates it.
        /// </summary>
        private readonly string dataDir = "c:\\Temp\\";
        /// <summary>
        /// List of table-name groups. Download iterates every group, so adding another array here
        /// adds its tables to each run.
        /// </summary>
        private readonly IList<string[]> datafilesAtNpd;
        private readonly string[] wellData;
        private string npdUrl;
        private readonly string thisIp;

        public NpdData() {
            // Same placeholders as the shared template: table name, format, then the IP value.
            npdUrl = "http://factpages.npd.no/ReportServer?/FactPages/TableView/{0}&rc:Parameters=f&rs:Format={1}&Top100=false&IpAddress={2}&CultureCode=en-en";
            // This is "" when no wireless interface is up with an IPv4 address, and the URL is
            // still built with it.
            thisIp = MyIpAddress.GetLocalIPv4(NetworkInterfaceType.Wireless80211);
            wellData = new[] { 
                "wellbore_exploration_all",
                "wellbore_development_all",
                "wellbore_other_all",
                "wellbore_core",
                "wellbore_core_photo",
                "wellbore_co2",
                "wellbore_oil_sample",
                "wellbore_formation_top",
                "wellbore_dst",
                "wellbore_casing_and_lot",
                "wellbore_mud",
                "wellbore_coordinates",
                "wellbore_npdid_overview",
                "wellbore_document",
                "wellbore_history",
            };
            datafilesAtNpd = new List<string[]> { 
                wellData 
            };
        }

        public void Download(string requiredFormat) {
            try {
                var webClient = new WebClient();
                webClient.Credentials = CredentialCache.DefaultNetworkCredentials;
                webClient.DownloadProgressChanged += WebClientDownloadProgressChanged;
                webClient.DownloadDataCompleted += WebClientDownloadCompleted;
                Console.WriteLine(string.Format("Downloading files to directory {0}:", dataDir));
                foreach (var wellDataSet in datafilesAtNpd) {
                    foreach (var well in wellDataSet) {
                        // A failure for one table is logged and the next table is tried.
                        try {
                            var url = new Uri(string.Format(npdUrl, well, requiredFormat, thisIp));
                            // The format string becomes the extension unchanged, so "csv" saves
                            // wellbore_core as "wellbore_core.csv".
                            var completeFileName = dataDir + well + "." + requiredFormat;
                            webClient.DownloadFile(url, completeFileName);
                            Console.WriteLine("Downloaded: " + well);
                        }
                        catch (Exception e) {
                            Console.WriteLine(string.Format("Error downloading data {0}:  {1}", well, e.Message));
                        }
                    }
                }
            }
            catch (Exception) {
                // Only failures outside the per-table handler arrive here, and they end the run.
                Console.WriteLine("Error creating web-client...");
            }            
        }

        void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            Console.WriteLine("Download status: {0}%.", e.ProgressPercentage);            
        }

        void WebClientDownloadCompleted(object sender, DownloadDataCompletedEventArgs e) {
            Console.WriteLine("Download finished!");
        }

        /// <summary>
        /// Standalone entry point that downloads every table as csv and then waits for Enter before
        /// exiting.
        /// </summary>
        public static void Main(string[] args) {
            const string requiredFormat = "csv";
            var npdData = new NpdData();
            var ipAddress = MyIpAddress.GetLocalIPv4(NetworkInterfaceType.Wireless80211);
            npdData.Download(requiredFormat);
            Console.WriteLine("Press enter to complete program.");
            var printOut = Console.ReadLine();
        }
    }
}
