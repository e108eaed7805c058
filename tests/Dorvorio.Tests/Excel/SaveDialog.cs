using System;
using System.IO;

namespace Dorvorio.Tests.Excel
{
    /// <summary>
    /// Answers the program's save dialog (FileBrowser runs the desktop's "zenity") with a fixed
    /// path: puts a "zenity" that prints the path first on PATH, and takes it off again on Dispose.
    /// </summary>
    internal sealed class SaveDialog : IDisposable
    {
        private readonly string _oldPath;
        private readonly string _folder;

        public SaveDialog(string fileName)
        {
            _folder = Path.Combine(Path.GetTempPath(), "dorvorio-excel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            Target = Path.Combine(_folder, fileName);
            var script = Path.Combine(_folder, "zenity");
            File.WriteAllText(script, "#!/bin/sh\nprintf '%s\\n' '" + Target + "'\n");
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            }
            _oldPath = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", _folder + Path.PathSeparator + _oldPath);
        }

        /// <summary>The path the dialog answers with.</summary>
        public string Target { get; }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", _oldPath);
            Directory.Delete(_folder, true);
        }
    }
}
