/*
 * Checks JsonValueStorage against a file with a unique name in the temp folder. Values set through
 * one storage are read by a second storage on the same path, and keys that were never set return
 * the defaults given to the getters. Each test deletes its file in finally, so no state is shared
 * between runs.
 */
using System;
using System.IO;
using Dorvorio.IO.ValueStorage;
using Xunit;

namespace Dorvorio.Tests.Settings
{
    /// <summary>
    /// Settings kept on this machine (e-mail, tenant, last folder): JsonValueStorage.
    /// </summary>
    public class JsonValueStorageTests
    {
        [Fact]
        public void ValuesWrittenToTheFileAreReadBackByANewStorage()
        {
            // A new GUID in N format, 32 hex digits with no dashes, makes the file name unique for
            // each run.
            var path = Path.Combine(Path.GetTempPath(), "dorvorio-settings-" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                var first = new JsonValueStorage(path);
                Assert.Equal("", first.GetString("email"));

                first.SetString("email", "ann@acme.test");
                first.SetInt("tenantId", 3);
                first.SetStringArray("recentFolders", new[] { "/data/a", "/data/b" });

                // A second storage on the same path sees every value, so each setter wrote to the
                // file without any explicit save.
                var second = new JsonValueStorage(path);
                Assert.Equal("ann@acme.test", second.GetString("email"));
                Assert.Equal(3, second.GetInt("tenantId"));
                Assert.Equal(new[] { "/data/a", "/data/b" }, second.GetStringArray("recentFolders"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void NumbersNotYetInTheFileReadAsTheirDefaults()
        {
            var path = Path.Combine(Path.GetTempPath(), "dorvorio-settings-" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                var storage = new JsonValueStorage(path);
                // Setting one string creates the file, so the numeric getters below read a file
                // that simply lacks their keys.
                storage.SetString("email", "ann@acme.test");

                // Each getter returns the default it was passed: -1, 1.5 and 60.5.
                Assert.Equal(-1, storage.GetInt("tenantId", -1));
                Assert.Equal(1.5f, storage.GetFloat("zoom", 1.5f));
                Assert.Equal(60.5, storage.GetDouble("latitude", 60.5));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
