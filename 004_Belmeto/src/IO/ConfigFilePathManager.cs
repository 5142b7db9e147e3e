/*
 * Resolves a main configuration file under a root folder, plus a fixed set of sibling override
 * files named after it. The constructor stores the path segments below the root. GetMainConfigFile
 * turns those segments into a path through the base GetFilePath, and GetAllConfigFiles derives the
 * hidden (dot-prefixed), machine and per-user variants in the same directory. The static factories
 * start from an existing file path, so the file's directory becomes the root and its name the
 * single base name.
 */
using Belmeto;
using Belmeto.Configuration;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.IO;
using System.Linq;

namespace Belmeto.IO {
    public class ConfigFilePathManager : FolderManager {
        public ConfigFilePathManager(DirectoryInfo root, params string[] baseNames)
                : base(root) {
            this.SetBaseName(baseNames);
        }

        public static ConfigFilePathManager CreateFrom(PathHelper pathHelper, string baseName, bool createFolder = true) {
            if(pathHelper == null) {
                throw new ArgumentNullException(nameof(pathHelper));
            }
            if(baseName == null) {
                throw new ArgumentNullException(nameof(baseName));
            }

            // The file returned by pathHelper is re-rooted: its directory becomes this manager's
            // root, and its name becomes the base name.
            return CreateFromMainConfigFile(
                pathHelper.GetFilePath(createFolder, baseName));
        }

        public static ConfigFilePathManager CreateFromMainConfigFile(FileInfo mainConfigFile) {
            return new ConfigFilePathManager(mainConfigFile.Directory,
                mainConfigFile.Name);
        }

        public static ConfigFilePathManager CreateFromMainConfigFile(string mainConfigFile)
            => CreateFromMainConfigFile(new FileInfo(mainConfigFile));

        public List<FileInfo> GetAllConfigFiles(bool onlyWhenExists = false, bool skipMain = false) {
            // Holds at most six entries in a fixed order: main, hidden main, machine, hidden
            // machine, user, hidden user. For example, "app.json" yields ".app.json",
            // "app.machine.json", ".app.machine.json", "app.user-<user name>.json" and
            // ".app.user-<user name>.json".
            List<FileInfo> fiSet = new(7);

            FileInfo mainConfigFile = GetMainConfigFile();
            var dir = mainConfigFile.DirectoryName;
            var confName =
                Path.GetFileNameWithoutExtension(mainConfigFile.Name);
            var ext = mainConfigFile.Extension;

            if(!skipMain) {
                fiSet.Add(mainConfigFile);
            }

            fiSet.Add(
                new FileInfo(Path.Combine(dir,
                    $".{confName}{ext}")));
            fiSet.Add(
                new FileInfo(Path.Combine(dir,
                    $"{confName}.machine{ext}")));
            fiSet.Add(
                new FileInfo(Path.Combine(dir,
                    $".{confName}.machine{ext}")));
            fiSet.Add(
                new FileInfo(Path.Combine(dir,
                    $"{confName}.user-{Environment.UserName}{ext}")));
            fiSet.Add(
                new FileInfo(Path.Combine(dir,
                    $".{confName}.user-{Environment.UserName}{ext}")));

            if(onlyWhenExists) {
                // Filtering keeps the original order and drops only the files that do not exist.
                fiSet = fiSet.Where(fi => fi.Exists)
                    .ToList();
            }

            return fiSet;
        }

        public FileInfo GetMainConfigFile(bool createFolder = false) {
            return this.GetFilePath(createFolder, ConfigBaseName);
        }

        private void SetBaseName(params string[] configBaseName) {
            if(configBaseName == null) {
                throw new ArgumentNullException(nameof(configBaseName));
            }
            // An empty array is also rejected, so ConfigBaseName always holds at least one segment
            // when GetPath is called.
            if(configBaseName.Length == 0) {
                throw new ArgumentNullException(nameof(configBaseName));
            }
            ConfigBaseName = configBaseName;
        }

        private string[] ConfigBaseName { get; set; }
    }
}
