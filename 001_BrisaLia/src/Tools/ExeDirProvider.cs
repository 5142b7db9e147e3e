/*
 * Directory provider for the executable's location, with keys kept in its root folder.
 */
using Belmeto.Configuration;

namespace BrisaLia.Tools {
    public class ExeDirProvider : DirProvider {
        public ExeDirProvider()
            : base(FolderLocation.Exe) {
            KeysFolderPath = Helper.RootFolder;
        }
    }
}
