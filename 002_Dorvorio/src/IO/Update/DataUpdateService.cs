/*
 * Downloads data files listed in a config file into one folder per section. The constructor reads
 * the config and sets defaults: the application directory for output and logs, and csv only.
 * DownloadNpd first lets the Local section override those defaults, then walks every other
 * section. Sections whose name contains "Shapefile" list full URLs fetched as they are, while
 * other sections list table names that are put into the report-server URL template once per
 * requested format. Each download failure is logged and the loop goes on.
 */
using System;
using System.IO;
using System.Net;

namespace Dorvorio.IO.Update {
    public class DataUpdateService {
        /// <summary>
        /// Placeholders: {0} is the table name, {1} the report format and {2} the IP address value
        /// sent with the request.
        /// </summary>
        public const string NPD_FACTPAGES_PARAM_URL = "http://factpages.npd.no/ReportServer?/FactPages/TableView/{0}&rc:Parameters=f&rs:Format={1}&Top100=false&IpAddress={2}&CultureCode=en-en";
        private readonly ConfigReader configReader;
        private string downloadDir;
        private string logDir;
        private string[] formatsToDownload;
        private readonly string thisIp;

        public DataUpdateService(string configFile) {
            configReader = new ConfigReader(configFile);
            // Section folders are built by appending the section name directly to this directory,
            // so any replacement from the config must also end with a path separator.
            downloadDir = AppDomain.CurrentDomain.BaseDirectory; // Start with local = application directory
            logDir = downloadDir;
            formatsToDownload = new[] { "csv" }; // Default
            // Fixed value sent as the IpAddress query parameter of every table download.
            thisIp = "203.0.113.10";
        }

        /// <summary>
        /// Downloads npd fact pages from http://factpages.npd.no/ReportServer?/FactPages
        /// </summary>
        public void DownloadNpd() {
            // For hvert data-element download latest file in xml, excel, ascii og csv (gjøres i konfigurasjon).
            // Data elementer defineres i config-filen.

            // Se om det ligger katalognavn og evt nedlastingsformater i config-filen
            var local = configReader.GetSectionElements("Local");
            // Overrides stay in the fields after the call, so later calls start from them. These
            // keys are split on '=' regardless of the reader's Delimiter, and a matching line
            // without '=' throws before the download try block is entered.
            if (local.Length != 0) {
                foreach (var elem in local) {
                    if (elem.StartsWith("datadir")) {
                        // Takes the text between the first and second '=', so "datadir=D:/data/"
                        // gives "D:/data/".
                        downloadDir = elem.Trim().Split('=')[1];
                    }
                    else if (elem.StartsWith("logdir")) {
                        logDir = elem.Trim().Split('=')[1];
                    }
                    else if (elem.StartsWith("format")) {
                        // No trimming here: "format=csv,excel" gives "csv" and "excel", but a
                        // space after a comma would stay in the format name and reach the URL and
                        // file name.
                        var elements = elem.Split('=')[1].Split(',');
                        if (elements.Length != 0) {
                            formatsToDownload = elements;
                        }
                    }
                }
            }

            try {
                var webClient = new WebClient();
                webClient.Credentials = CredentialCache.DefaultNetworkCredentials;
                webClient.DownloadProgressChanged += WebClientDownloadProgressChanged;
                webClient.DownloadDataCompleted += WebClientDownloadCompleted;
                Console.WriteLine(string.Format("Downloading files to directory {0}:", downloadDir));
                foreach (var section in configReader.SectionNames) {
                    if (!section.Equals("Local")) {
                        // For example, downloadDir "D:/data/" and section "Wells" give
                        // "D:/data/Wells/".
                        var workDir = string.Format("{0}{1}/",downloadDir,section);
                        if (!Directory.Exists(workDir)) {
                            Directory.CreateDirectory(workDir);
                        }
                        var elements = configReader.GetSectionElements(section);
                        // Case-sensitive substring match, so both "Shapefiles" and "WellShapefile"
                        // are treated as URL lists.
                        if (section.Contains("Shapefile")) {
                            foreach (var element in elements) {
                                try {
                                    var url = new Uri(element);
                                    // The local file name is the last '/'-separated segment, so
                                    // ".../files/wells.zip" is saved as wells.zip in the section
                                    // folder.
                                    var fileName = element.Trim().Split('/');
                                    var localFileName = fileName[fileName.Length-1];
                                    var completeFileName = string.Format("{0}{1}", workDir, localFileName);
                                    webClient.DownloadFile(url, completeFileName);
                                    Console.WriteLine(string.Format("Downloaded shapefile: {0} ", completeFileName));
                                }
                                catch (Exception e) {
                                    Console.WriteLine(string.Format("Error downloading shape data {0}:  {1}", element, e.Message));
                                }
                            }
                        }

                        else {
                            foreach (var element in elements) {
                                try {
                                    // One try block covers all formats of a table, so the first
                                    // failing format skips the remaining formats for that table.
                                    foreach (var requiredFormat in formatsToDownload) {
                                        var fileExtension = requiredFormat;
                                        // Any format name containing "excel" is saved with the
                                        // .xls extension; other formats use their own name, e.g.
                                        // table "field" in csv goes to workDir plus "field.csv".
                                        if (requiredFormat.Contains("excel")) {
                                            fileExtension = "xls";
                                        }
                                        var url = new Uri(string.Format(NPD_FACTPAGES_PARAM_URL, element, requiredFormat, thisIp));
                                        var completeFileName = string.Format("{0}{1}.{2}", workDir, element, fileExtension);
                                        webClient.DownloadFile(url, completeFileName);
                                        webClient.DownloadFile(url, completeFileName);
                                        Console.WriteLine(string.Format("Downloaded: {0} [{1}] --> {2}", element, requiredFormat, completeFileName));
                                    }
                                }
                                catch (Exception e) {
                                    Console.WriteLine(string.Format("Error downloading data {0}:  {1}", element, e.Message));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) {
                // Reached only for failures outside the per-element handlers, such as creating a
                // section folder, and it ends the whole run.
                Console.WriteLine("Error creating web-client...");
            }            
        }

        /// <summary>
        /// Attached to the client in DownloadNpd; it only writes the reported percentage to the
        /// console.
        /// </summary>
        void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            Console.WriteLine("Download status: {0}%.", e.ProgressPercentage);            
        }

        void WebClientDownloadCompleted(object sender, DownloadDataCompletedEventArgs e) {
            Console.WriteLine("Download finished!");
        }
    }
}
