/*
 * Holds a process-wide IImageViewer in Default, assigned once in the static constructor; both
 * switch arms create a Diagnostics.PhotoViewer.
 */
using Belmeto.Sys;

namespace Belmeto.Imaging {
    public class ImageViewerHelper {
        public static IImageViewer Default;

        static ImageViewerHelper() {
            Default = UnitTestDetector.IsRunningFromNUnit switch
            {
                false => new Diagnostics.PhotoViewer(),
                _ => new Diagnostics.PhotoViewer()
            };
        }
    }
}
