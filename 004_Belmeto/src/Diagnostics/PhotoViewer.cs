using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Belmeto.Imaging;
using Belmeto.Sys;

namespace Belmeto.Diagnostics
{
    /// <summary>
    /// Shows an image in the system's viewer: the file's associated program on Windows, xdg-open
    /// elsewhere. Wait and Delete follow the started process, so with a launcher that hands the
    /// file to an already running viewer and exits, they take effect when the launcher ends.
    /// </summary>
    public class PhotoViewer : IImageViewer
    {
        /// <summary>
        /// Always true: the file is deleted once the viewer process has ended.
        /// </summary>
        public bool SupportDeletedFile
        {
            get { return true; }
        }

        /// <summary>
        /// With Wait the call blocks until the viewer ends; Delete without Wait deletes the file in
        /// the background when it ends. A viewer that cannot be started throws, and the file is
        /// then left to the caller.
        /// </summary>
        public void ShowImage(string fileName, ImageViewerBehavior action = ImageViewerBehavior.Wait)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            Process process = Process.Start(GetStartInfo(Path.GetFullPath(fileName)));
            bool delete = action.HasFlag(ImageViewerBehavior.Delete);
            if (action.HasFlag(ImageViewerBehavior.Wait))
            {
                process?.WaitForExit();
                process?.Dispose();
                if (delete)
                {
                    File.Delete(fileName);
                }
            }
            else if (delete)
            {
                Task.Run(() =>
                {
                    process?.WaitForExit();
                    process?.Dispose();
                    File.Delete(fileName);
                });
            }
            else
            {
                process?.Dispose();
            }
        }

        private static ProcessStartInfo GetStartInfo(string fullPath)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return new ProcessStartInfo(fullPath) { UseShellExecute = true };
            }

            return new ProcessStartInfo("xdg-open", fullPath.EscapeCommandArgument()) { UseShellExecute = false };
        }
    }
}
