using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Dorvorio.Player
{
    /// <summary>
    /// Dorvorio.Player --api URL --data FOLDER --email E-MAIL --password PASSWORD [--seconds N]:
    /// runs the main scene against the API at URL with FOLDER as the persistent data folder.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["seconds"] = "120" };
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }

            if (!options.ContainsKey("api") || !options.ContainsKey("data") || !options.ContainsKey("email") || !options.ContainsKey("password"))
            {
                Console.Error.WriteLine("usage: Dorvorio.Player --api URL --data FOLDER --email E-MAIL --password PASSWORD [--seconds N]");
                return 2;
            }

            Directory.CreateDirectory(options["data"]);
            PlayerStart.BuildScene(options["api"], Path.GetFullPath(options["data"]));
            var finished = PlayerStart.Run(options["email"], options["password"], float.Parse(options["seconds"], CultureInfo.InvariantCulture));
            return finished ? 0 : 1;
        }
    }
}
