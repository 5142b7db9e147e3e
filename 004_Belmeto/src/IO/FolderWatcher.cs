/*
 * Watches a folder and passes every change, creation, deletion and rename notification to a
 * TaskSerializer built around the caller's action. IsEnabled wraps EnableRaisingEvents and logs
 * each change to it. When Global.VerboseLog is set, each event's type and path are logged, and a
 * null callback is replaced with one that only logs.
 */
using log4net;
using Belmeto.Threading.Tasks;
using System;
using System.IO;

namespace Belmeto.IO {
    public class FolderWatcher : FileSystemWatcher {
        private static readonly ILog Log =
            LogManager.GetLogger(
                nameof(FolderWatcher));
        private readonly TaskSerializer<FileSystemEventArgs> _runner;

        public bool IsEnabled {
            get => EnableRaisingEvents;
            set {
                EnableRaisingEvents = value;
                Log.Debug($"EnableRaisingEvents = {EnableRaisingEvents}");
            }
        }

        #region Constructors

        public FolderWatcher(
            string root,
            Action<FileSystemEventArgs>? changeAction)
                : base(root) {
            if(root is null) {
                throw new ArgumentNullException(nameof(root));
            }

            Log.Debug($"Setup FileSystem watcher {root}");
            // All four events share one handler; rename events arrive as RenamedEventArgs, which
            // derives from FileSystemEventArgs.
            this.Changed += this.MyFileSystemWatcher_Changed;
            this.Created += this.MyFileSystemWatcher_Changed;
            this.Deleted += this.MyFileSystemWatcher_Changed;
            this.Renamed += this.MyFileSystemWatcher_Changed;

            if(Global.VerboseLog) {
                // Without verbose logging, a null changeAction is passed to the TaskSerializer
                // unchanged.
                changeAction ??= new Action<FileSystemEventArgs>(this.FileSystemChanged);
            }

            _runner = new TaskSerializer<FileSystemEventArgs>(changeAction);
        }

        #endregion

        protected override void Dispose(bool disposing) {
            Log.Debug($"Dispose Monitor {this.Path}");
            base.Dispose(disposing);
        }


        private void FileSystemChanged(FileSystemEventArgs e) {
            Log.Debug("FileSystem changed!");
        }
        private void MyFileSystemWatcher_Changed(
            object? sender,
            FileSystemEventArgs? e) {
            if(Global.VerboseLog) {
                Log.Debug($"{e.ChangeType}: {e.FullPath}");
            }

            _runner.Run(e!);
        }
    }
}
