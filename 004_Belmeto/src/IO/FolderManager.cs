/*
 * Maps relative path segments to full file and folder paths under a fixed root, optionally
 * creating the parent folders. It also deletes files along with any folders left empty, up to the
 * root. Every path builder goes through GetPath, which rejects empty input and segments containing
 * ':', then normalizes root plus segments with Path.GetFullPath. The distributed variant spreads
 * files over two levels of subfolders named after the first two characters of the file name.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace Belmeto.IO {
    public class FolderManager {
        private readonly string _fullRoot;
        private readonly string[] _fullRootArr;

        public FolderManager(DirectoryInfo root) {
            // The root is resolved to a full path once. _fullRootArr lets GetPath prepend it to
            // the child segments in a single Combine call.
            _fullRoot = root.FullName;
            Root = new DirectoryInfo(_fullRoot);
            _fullRootArr = new[] { _fullRoot };
        }

        public DirectoryInfo Root { get; }

        public void DeleteFolder(string dir) {
            try {
                // Climbs upward, deleting each folder non-recursively and stopping at the root.
                // For root C:\r and dir C:\r\a\b, it deletes b, then a, then stops. A folder that
                // is not empty raises IOException, which ends the climb quietly; an
                // UnauthorizedAccessException is not an IOException and propagates.
                while(dir != null) {
                    if(Root.AreEquals(dir)) {
                        return;
                    }
                    Directory.Delete(dir, false);
                    dir = Path.GetDirectoryName(dir);
                }
            }
            catch(IOException) {
            }
        }

        public void DeleteWithFolder(FileInfo fi) {
            File.Delete(fi.FullName);
            DeleteFolder(Path.GetDirectoryName(fi.FullName));
        }

        public FileInfo EnsureFolder(FileInfo fi) {
            EnsureFolder(fi.DirectoryName);
            // A new FileInfo is returned so the caller's object does not keep file state cached
            // from before the folder existed.
            return new FileInfo(fi.FullName);
        }

        public DirectoryInfo EnsureFolder(DirectoryInfo di) {
            EnsureFolder(di.FullName);
            return new DirectoryInfo(di.FullName);
        }

        public FileInfo GetDistributedFilePath(bool createFolder, params string[] baseName) {
            if(baseName == null) {
                throw new ArgumentNullException(nameof(baseName));
            }
            if(baseName.Length == 0) {
                throw new ArgumentNullException(nameof(baseName));
            }
            // For example, segments "data" and "abcdef.txt" resolve to <root>\data\a\b\cdef.txt.
            FileInfo result = GetDistributedFilePathEx(GetFilePath(baseName));
            if(createFolder) {
                EnsureFolder(result);
            }

            return result;
        }

        public FileInfo GetDistributedFilePath(params string[] baseName) {
            return GetDistributedFilePath(false, baseName);
        }

        public FileInfo GetFilePath(params string[] children) => new(GetPath(children));

        public FileInfo GetFilePath(bool createFolder, params string[] children) {
            FileInfo result = new(GetPath(children));
            return createFolder
                ? EnsureFolder(result)
                : result;
        }

        public DirectoryInfo GetFolderPath(params string[] children) =>
            new(GetPath(children));

        public DirectoryInfo GetFolderPath(bool createFolder, params string[] children) {
            DirectoryInfo result = new(GetPath(children));
            return createFolder
                ? EnsureFolder(result)
                : result;
        }

        protected string GetPath(params string[] children) {
            if(children == null) {
                throw new ArgumentNullException(nameof(children));
            }
            if(children.Length == 0) {
                throw new ArgumentNullException(nameof(children));
            }
            // A drive-qualified segment such as "D:\x" would make Path.Combine discard the root,
            // so any ':' is refused.
            if(children.Any(s => s.Contains(":"))) {
                throw new Exception("Children cannot contains ':' !");
            }
            return
                Path.GetFullPath(Path.Combine(_fullRootArr.Concat(children)
                    .ToArray()));
        }

        private void EnsureFolder(string folder) {
            if(!Directory.Exists(folder)) {
                Directory.CreateDirectory(folder);
            }
        }

        private FileInfo GetDistributedFilePathEx(FileInfo filePath) {
            var directoryName = filePath.DirectoryName;
            var fileName = filePath.Name;

            // A file name shorter than three characters, or one with no directory, is returned
            // unsplit. An empty name throws, reported under "baseName".
            return string.IsNullOrEmpty(fileName)
                ? throw new ArgumentNullException("baseName")
                : fileName.Length >= 3 && directoryName != null
                        ? new FileInfo(Path.Combine(directoryName,
                            fileName.Substring(0, 1),
                            fileName.Substring(1, 1),
                            fileName.Substring(2)))
                        : filePath;
        }
    }
}
