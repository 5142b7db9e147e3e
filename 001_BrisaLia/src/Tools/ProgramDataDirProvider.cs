/*
 * Directory provider for the ProgramData location, with its keys folder from Helper.AssertFolder.
 */
using Belmeto.Configuration;

namespace BrisaLia.Tools {
    public class ProgramDataDirProvider : DirProvider {
        public ProgramDataDirProvider()
            : base(FolderLocation.ProgramData) {
            KeysFolderPath = Helper.AssertFolder();
        }
    }
}
