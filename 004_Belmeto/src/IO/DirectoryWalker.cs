/*
 * Walks a directory tree from Root and raises DirectoryFound for each directory before listing its
 * immediate subdirectories. Each subdirectory that passes the attribute filter is walked in its
 * own task on a scheduler shared by the instance and built with MaxTasks. Run therefore returns
 * once the root's children are queued, not when the whole walk is done. Dispose calls the
 * scheduler's Wait. Directories that handlers add are filtered and queued the same way.
 */
using Belmeto.Threading.Tasks.Schedulers;
using Belmeto.Threading.Tasks;
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Belmeto.IO {
    public class DirectoryWalker : IDisposable {
        /// <summary>
        /// This value is read only when a walker is constructed, so changing it affects later
        /// instances only.
        /// </summary>
        public static int MaxTasks = Global.DefaultMaxTasks;

        private static readonly ILog Log =
           LogManager.GetLogger(
               nameof(DirectoryWalker));

        private bool _disposed;

        private readonly LimitedConcurrencyLevelTaskScheduler _taskScheduler
                = new(
                    MaxTasks);


        public event DirectoryFoundEventHandler DirectoryFound;

        public FileAttributes[] Exclude { get; set; } = { FileAttributes.Hidden, FileAttributes.Temporary };

        public string Root { get; set; }

        public bool UseParallel { get; set; } = true;

        public DirectoryWalker(string root) {
            this.Root = root;
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Run() {
            Walk(new DirectoryInfo(this.Root));
        }

        protected virtual void OnDirectoryFound(DirectoryFoundEventArgs args) {
            DirectoryFound?.Invoke(this, args);
        }

        private void CheckAndWalk(string directory) {
            DirectoryInfo di = CheckDirectory(directory);
            if(di != null) {
                Task.Factory.StartNew(() => Walk(di),
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning,
                    _taskScheduler);
            }
        }

        private DirectoryInfo CheckDirectory(string directory) {
            DirectoryInfo result = new(directory);
            FileAttributes attrs = result.Attributes;
            return
                Exclude.Any(fa => (attrs & fa) == fa)
                    ? null
                    : result;
        }

        private void Dispose(bool disposing) {
            if(!disposing) {
                return;
            }

            if(!this._disposed) {
                // Runs once, and only on the explicit Dispose path.
                _taskScheduler.Wait();
                this._disposed = true;
            }
        }

        private void Walk(DirectoryInfo di) {
            try {
                DirectoryFoundEventArgs args = new(di);
                this.OnDirectoryFound(args);
                // Extra directories are queued before Cancel is checked, so they are walked even
                // when the current directory's children are skipped.
                if(args.MoreDirectories != null) {
                    foreach(DirectoryInfo mdi in args.MoreDirectories.Where(mdi => mdi.Exists)) {
                        this.CheckAndWalk(mdi.FullName);
                    }
                }
                if(args.Cancel) {
                    return;
                }

                var directories = Directory.GetDirectories(di.FullName,
                    "*",
                    SearchOption.TopDirectoryOnly);

                if(this.UseParallel) {
                    // The parallel loop only spreads out the checking and queuing; the walks
                    // themselves still run on the scheduler.
                    Parallel.ForEach(directories, CheckAndWalk);
                } else {
                    foreach(var directory in directories) {
                        this.CheckAndWalk(directory);
                    }
                }
            }
            catch(Exception ex) {
                Log.Error(ex.Message, ex);
                // When a walk runs inside a scheduled task, the rethrow faults that task and does
                // not reach Run's caller.
                throw;
            }
        }
    }
}
