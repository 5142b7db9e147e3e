using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Belmeto.Configuration {

    public class SuperGlobalHelper {

        #region Constructors

        /// <summary>
        /// Creates a new instance of a <see cref="SuperGlobalHelper"/> class and retrieves configurations from superglobal file
        /// </summary>
        /// <param name="appName"></param>
        public SuperGlobalHelper(String appName) {
            if (appName == null) {
                throw new ArgumentNullException("appName");
            }
            // The null check above keeps ArgumentNullException for null. This check only catches
            // the empty string.
            if (String.IsNullOrEmpty(appName)) {
                throw new ArgumentException("App Name can not be empty", "appName");
            }
            AppName = appName;
            ConfigFileLocations = new List<FileInfo>();
            ConfigFileData = new Dictionary<FileInfo, string>();
            Reload();
        }

        /// <summary>
        /// Creates a new instance of a <see cref="SuperGlobalHelper"/> class and retrieves configurations from superglobal file
        /// using EntryAssembly Name as App Name
        /// </summary>
        private SuperGlobalHelper() : this(EntryAssembly.Name) { }

        /// <summary>
        /// Default <see cref="SuperGlobalHelper"/> instance
        /// </summary>
        public static readonly SuperGlobalHelper Default;

        #endregion Constructors


        #region Static Members

        private static readonly Object Lock;
        private static readonly ILog Log;

        /// <summary>
        /// Default is built while the type initializes, so a failure reading any file surfaces as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        static SuperGlobalHelper() {
            Lock = new object();
            Log = LogManager.GetLogger("SuperGlobalHelper");
            lock (Lock) {
                if (Default == null) {
                    Default = new SuperGlobalHelper();
                }
            }
        }

        #endregion


        #region Properties

        /// <summary>
        /// Application Name to use to load configurations
        /// </summary>
        public String AppName { get; set; }

        /// <summary>
        /// Collection of config file data where <see cref="FileInfo"/> as key and json file content as value
        /// </summary>
        public Dictionary<FileInfo, String> ConfigFileData { get; private set; }

        /// <summary>
        /// Collection of possible superglobal json file location used to load configurations.
        /// </summary>
        public List<FileInfo> ConfigFileLocations { get; private set; }

        #endregion Properties


        #region Methods

        /// <summary>
        /// Fill an existing <see cref="Object"/> with configuration properties values stored inside
        /// superglobal.json files.
        /// </summary>
        /// <param name="target">An existing <see cref="Object"/> to fill with configuration property</param>
        /// <exception cref="System.ArgumentNullException"/>
        public void Load(Object target) {
            //Bypass json deserialization error (no rollback aviable)
            foreach (KeyValuePair<FileInfo, String> kvp in ConfigFileData) {
                // Each file is populated on its own; a bad file is logged and skipped. Properties
                // already set from it stay set, because PopulateObject cannot roll back partial
                // writes.
                try {
                    if (!String.IsNullOrWhiteSpace(kvp.Value)) {
                        // A null target makes PopulateObject throw, and that exception is caught
                        // and only logged per file.
                        JsonConvert.PopulateObject(kvp.Value, target);
                    }
                } catch (Exception ex) {
                    //Handle wrong json content (incomplete, bad formatting, etc)
                    Log.Warn(String.Format("{0}: {1}", kvp.Key.FullName, ex.Message));
                }
            }
        }

        /// <summary>
        /// Fill a <typeparamref name="T"/> object with configuration properties values stored inside
        /// superglobal.json files.
        /// </summary>
        /// <typeparam name="T">A type that have a parameterless constructor</typeparam>
        /// <returns>The populate object</returns>
        public T Load<T>() where T : new() {
            // Files that are missing or invalid leave the default values from T's constructor in
            // place.
            T settings = new T();
            Load(settings);
            return settings;
        }

        /// <summary>
        /// Reload the <see cref="SuperGlobalHelper"/> instance reading the json superglobal files using AppName loaded.
        /// </summary>
        public void Reload() {
            // Both collections are cleared first, so a changed AppName or a deleted file does not
            // leave stale entries behind.
            ConfigFileLocations.Clear();
            ConfigFileData.Clear();
            const String SubFolderName = "BelmetoSoft";
            var sharedFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SubFolderName);
            var appdataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SubFolderName);
            var localAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SubFolderName);

            const String JsonFileName = "superglobal.json";
            var appSpecificJsonFileName = String.Format("superglobal.{0}.json", AppName);

            string[] names = { JsonFileName, appSpecificJsonFileName };
            string[] folders = { sharedFolder, appdataFolder, localAppDataFolder };
            // Names are the outer loop, so all three generic superglobal.json files come before
            // any app-specific file. That gives six candidate paths: shared, roaming, local for
            // each name.
            foreach (var name in names) {
                foreach (var folder in folders) {
                    ConfigFileLocations.Add(new FileInfo(Path.Combine(folder, name)));
                }
            }
            // Files are read in ConfigFileLocations order and Load applies them in the same order,
            // so later files override earlier ones. Example: a key set in the shared
            // superglobal.json and again in the local app-specific file ends with the local value.
            foreach (var fileLocation in ConfigFileLocations) {
                var fileData = ReadData(fileLocation);
                // Missing files yield null and are skipped. An existing empty file is still stored
                // and later ignored by Load.
                if (fileData != null) {
                    ConfigFileData.Add(fileLocation, fileData);
                }
            }
        }

        private String ReadData(FileInfo fi) {
            Log.Debug(String.Format("Read Data: {0}", fi.FullName));
            if (!fi.Exists) {
                return null;
            }
            // Read errors other than absence, such as access denied, are not caught here and
            // propagate out of Reload.
            return File.ReadAllText(fi.FullName, Encoding.UTF8);
        }

        #endregion Methods

    }
}
