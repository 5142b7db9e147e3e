/*
 * Carries one visited directory to DirectoryFound handlers. A handler can set Cancel to skip that
 * directory's children, or list extra directories in MoreDirectories to walk.
 */
using System.Collections.Generic;
using System.IO;

namespace Belmeto.IO {
    public class DirectoryFoundEventArgs {
        public DirectoryFoundEventArgs(DirectoryInfo di) {
            Directory = di;
        }

        public bool Cancel { get; set; }

        public DirectoryInfo Directory { get; }

        public List<DirectoryInfo> MoreDirectories { get; set; }
    }
}
