using System.Runtime.CompilerServices;

namespace Belmeto.IO {
    /// <summary>
    /// Status information about a found directory while walking
    /// </summary>
    public delegate void DirectoryFoundEventHandler(DirectoryWalker sender, DirectoryFoundEventArgs args);
}
