/*
 * Checks the JSON configuration layer on files in a temporary folder that each test instance
 * creates and Dispose deletes. NewConfig builds a PathHelper rooted there with an App child, so
 * every file lives in root/App, and Load applies the main file and then its overlay files in list
 * order onto an existing object. The last test uses the per-user SuperGlobalHelper locations
 * instead, and it creates and removes only the folders it needs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Belmeto.Configuration;
using Belmeto.IO;
using Belmeto.Json;
using Xunit;

namespace Belmeto.Tests
{
    public class ConfigurationTests : IDisposable
    {
        public class Settings
        {
            public string Server { get; set; }
            /// <summary>
            /// A default that survives Load when no file sets Key.
            /// </summary>
            public string Key { get; set; } = "default";
            public int Port { get; set; }
        }

        /// <summary>
        /// PathHelper.Initialize runs once per process; the lock keeps parallel test instances from
        /// both calling it.
        /// </summary>
        private static readonly object InitLock = new object();
        private readonly string _root = Path.Combine(Path.GetTempPath(), "belmeto-cfg-" + Guid.NewGuid().ToString("N"));

        public ConfigurationTests()
        {
            lock (InitLock)
            {
                if (PathHelper.Local == null)
                {
                    PathHelper.Initialize(new string[0], new string[0]);
                }
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        private JsonConfigEx<Settings> NewConfig()
        {
            // BaseChilds puts the files under _root/App, as the path check in the first test
            // shows.
            var helper = new PathHelper(_root) { BaseChilds = new[] { "App" } };
            return new JsonConfigEx<Settings>(ConfigFilePathManager.CreateFrom(helper, "config.json"));
        }

        /// <summary>
        /// Writes an overlay next to the main file; each caller saves first, which puts the App
        /// folder in place.
        /// </summary>
        private void Write(string name, string json) => File.WriteAllText(Path.Combine(_root, "App", name), json);

        [Fact]
        public void ConfigSavedUnderPathHelperLoadsBack()
        {
            var config = NewConfig();
            config.Save(new Settings { Server = "http://127.0.0.1:5000", Port = 5 });

            var loaded = new Settings();
            Assert.True(config.Load(loaded));
            Assert.Equal(Path.Combine(_root, "App", "config.json"), config.MainConfigFile.FullName);
            Assert.Equal("http://127.0.0.1:5000", loaded.Server);
            Assert.Equal(5, loaded.Port);
        }

        [Fact]
        public void OverlayFilesApplyInListOrderAndLaterFilesWin()
        {
            var config = NewConfig();
            string user = "config.user-" + Environment.UserName + ".json";
            // Each level has a dot-prefixed twin that follows it, and the per-user file name
            // carries the current user name.
            Assert.Equal(new[] { "config.json", ".config.json", "config.machine.json", ".config.machine.json", user, "." + user },
                config.PathManager.GetAllConfigFiles().Select(f => f.Name));

            config.Save(new Settings { Server = "main", Port = 1 });
            Write(".config.json", "{\"Port\": 2, \"Key\": \"hidden\"}");
            Write(user, "{\"Port\": 3}");
            var loaded = new Settings();
            Assert.True(config.Load(loaded));
            // Server comes from config.json and Key from .config.json, while Port goes 1, then 2,
            // then 3 from the user file, which applies last.
            Assert.Equal(("main", "hidden", 3), (loaded.Server, loaded.Key, loaded.Port));
        }

        [Fact]
        public void MissingFileCountsAsSuccessAndBrokenFileFails()
        {
            var config = NewConfig();
            var loaded = new Settings();
            // With no files at all, Load still reports success and the object keeps its defaults.
            Assert.True(config.Load(loaded));
            Assert.Equal("default", loaded.Key);

            config.Save(new Settings());
            Write("config.machine.json", "{\"Port\": \"no number\"}");
            // A value in any overlay that cannot convert to int makes the whole Load return false.
            Assert.False(config.Load(new Settings()));
        }

        [Fact]
        public void LoadReadsWithTheSerializerSettingsThatSaveWrote()
        {
            var helper = new PathHelper(_root) { BaseChilds = new[] { "App" } };
            var config = new JsonConfigEx<DataHelpersTests.Host>(ConfigFilePathManager.CreateFrom(helper, "config.json"));
            // The converter is added to the config's own serializer, which both Save and Load use,
            // so the address round-trips.
            config.Serializer.Converters.Add(new IPAddressConverter());
            config.Save(new DataHelpersTests.Host { Address = IPAddress.Loopback });

            var loaded = new DataHelpersTests.Host();
            Assert.True(config.Load(loaded));
            Assert.Equal(IPAddress.Loopback, loaded.Address);
        }

        [Fact]
        public void EmptyStringsAreLeftOutOnSave()
        {
            var config = NewConfig();
            config.Save(new Settings { Server = "", Key = "" });

            string json = File.ReadAllText(config.MainConfigFile.FullName);
            Assert.DoesNotContain("Server", json);
            Assert.DoesNotContain("Key", json);
            // Empty strings are dropped, but a zero int is still written.
            Assert.Contains("\"Port\": 0", json);
        }

        [Fact]
        public void SuperGlobalFilesApplyInOrderAndLaterFilesWin()
        {
            var helper = new SuperGlobalHelper("BelmetoTests-" + Guid.NewGuid().ToString("N"));
            // [4] roaming and [5] local app data, both app specific: the local file comes last.
            FileInfo roaming = helper.ConfigFileLocations[4], local = helper.ConfigFileLocations[5];
            // Records which folders were missing beforehand, so cleanup deletes only the folders
            // this test made.
            bool[] created = { !roaming.Directory.Exists, !local.Directory.Exists };
            try
            {
                Directory.CreateDirectory(roaming.DirectoryName);
                Directory.CreateDirectory(local.DirectoryName);
                File.WriteAllText(roaming.FullName, "{\"Server\": \"roaming\", \"Port\": 1}");
                File.WriteAllText(local.FullName, "{\"Port\": 2}");
                helper.Reload();

                var loaded = helper.Load<Settings>();
                Assert.Equal(("roaming", 2), (loaded.Server, loaded.Port));
            }
            finally
            {
                File.Delete(roaming.FullName);
                File.Delete(local.FullName);
                if (created[0]) roaming.Directory.Delete();
                if (created[1] && local.Directory.Exists) local.Directory.Delete();
            }
        }
    }
}
