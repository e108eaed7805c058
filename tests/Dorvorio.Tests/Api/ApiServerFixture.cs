using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Dorvorio.Startup;
using Xunit;

// The engine stand-in runs one frame loop per process, so tests that drive it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorvorio.Tests.Api
{
    internal static class TestDataFolder
    {
        /// <summary>
        /// Gives this test run a fresh persistentDataPath, so settings that an earlier run or the program saved on
        /// this machine (such as the remembered tenant) do not reach the tests; the folder goes when the run ends.
        /// </summary>
        [ModuleInitializer]
        internal static void UseFreshFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "dorvorio-tests-" + Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = folder;
            AppDomain.CurrentDomain.ProcessExit += (_, _) =>
            {
                try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            };
        }
    }

    /// <summary>
    /// Starts the API stand-in (stubs/DorvorioApiServer) on a free port of 127.0.0.1 with a
    /// fresh data folder holding two tenants and their users (the stand-in adds its seed's change log),
    /// points DorvorioConstants' base URLs at it, and stops it at the end.
    /// </summary>
    public sealed class ApiServerFixture : IDisposable
    {
        // The user and tenant of the README's start (as in stubs/DorvorioApiServer/seed/users.json).
        public const string Email = "ann@acme.test";
        public const string Password = "s3cret-pw";
        public const string TenancyName = "acme";
        public const int TenantId = 3;
        /// <summary>A second user, in the fixture's tenant and in "borealis".</summary>
        public const string TwoTenantEmail = "ole@acme.test";

        private Process _server;

        public ApiServerFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "dorvorio-api-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, "users.json"), $@"{{
  ""tenants"": [ {{ ""id"": {TenantId}, ""tenancyName"": ""{TenancyName}"", ""tenancyCode"": ""AC"", ""name"": ""Acme"", ""isActive"": true }},
                 {{ ""id"": 4, ""tenancyName"": ""borealis"", ""tenancyCode"": ""BO"", ""name"": ""Borealis"", ""isActive"": true }} ],
  ""users"": [ {{ ""id"": 11, ""tenantId"": {TenantId}, ""userName"": ""ann"", ""emailAddress"": ""{Email}"", ""password"": ""{Password}"",
                ""name"": ""Ann"", ""surname"": ""Smith"", ""timezone"": ""UTC"" }},
               {{ ""id"": 12, ""tenantId"": {TenantId}, ""userName"": ""ole"", ""emailAddress"": ""{TwoTenantEmail}"", ""password"": ""{Password}"" }},
               {{ ""id"": 13, ""tenantId"": 4, ""userName"": ""ole"", ""emailAddress"": ""{TwoTenantEmail}"", ""password"": ""{Password}"" }} ]
}}");

            // Port 0: the server binds a free port itself and names it, so no other process can take it in between.
            // A server that stops before naming its address (seen rarely, with no output) is started again, up to three times.
            for (var attempt = 1; ; attempt++)
            {
                _server = Process.Start(new ProcessStartInfo("dotnet")
                {
                    ArgumentList = { ServerAssembly(), "--port", "0", "--data", DataFolder },
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                });
                try
                {
                    BaseUrl = ReadServerUrl() + "/";
                    break;
                }
                catch (InvalidOperationException) when (attempt < 3)
                {
                    _server.Dispose();
                }
            }

            PointProgramAtServer();
        }

        /// <summary>Points DorvorioConstants' base URLs (what a new SessionManager's API client uses) at this stand-in.</summary>
        public void PointProgramAtServer()
        {
            DorvorioConstants.DevBaseUrl = BaseUrl;
            DorvorioConstants.BetaBaseUrl = BaseUrl;
            DorvorioConstants.ProdBaseUrl = BaseUrl;
        }

        /// <summary>The server's base URL.</summary>
        public string BaseUrl { get; }

        /// <summary>The server's data folder.</summary>
        public string DataFolder { get; }

        /// <summary>Steps the engine's frame loop until done() holds or the time is up.</summary>
        public static bool RunFramesUntil(Func<bool> done, int timeoutMs = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }

                PlayerLoop.Step();
                Thread.Sleep(5);
            }

            return true;
        }

        private static string ServerAssembly()
        {
            // The test runs from tests/Dorvorio.Tests/bin/<Configuration>/net10.0; the server is built beside it.
            var testBin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var configuration = testBin.Parent.Name;
            var root = testBin;
            while (root != null && !File.Exists(Path.Combine(root.FullName, "Dorvorio.sln")))
            {
                root = root.Parent;
            }

            return Path.Combine(root.FullName, "stubs", "DorvorioApiServer", "bin", configuration, testBin.Name, "DorvorioApiServer.dll");
        }

        private string ReadServerUrl()
        {
            const string marker = "Dorvorio API stand-in on ";
            var line = _server.StandardOutput.ReadLineAsync();
            while (line.Wait(20000) && line.Result != null)
            {
                if (line.Result.StartsWith(marker))
                {
                    // The server keeps writing; draining its output keeps it from blocking on a full pipe.
                    _ = _server.StandardOutput.ReadToEndAsync();
                    _ = _server.StandardError.ReadToEndAsync();
                    return line.Result.Substring(marker.Length).Split(',')[0];
                }

                line = _server.StandardOutput.ReadLineAsync();
            }

            if (_server.HasExited)
            {
                throw new InvalidOperationException($"The API stand-in stopped ({_server.ExitCode}): " + _server.StandardError.ReadToEnd());
            }

            throw new TimeoutException("The API stand-in did not start listening.");
        }

        public void Dispose()
        {
            if (!_server.HasExited)
            {
                _server.Kill();
                _server.WaitForExit(5000);
            }

            _server.Dispose();
            Directory.Delete(DataFolder, true);
        }
    }
}
