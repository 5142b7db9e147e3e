namespace Belmeto.Imaging {

    /// <summary>
    /// Delegate a class that show an image for the user 
    /// </summary>
    public interface IImageViewer {

        /// <summary>
        /// Supports temporary located file. Most viewer create a proxy instance of the
        /// image viewer and delete file during the startup, so implementation must if
        /// supports this workarounds to inform the <see cref="ImageViewerBehavior"/>
        /// only if feature is supported.
        /// </summary>
        bool SupportDeletedFile { get; }

        /// <summary>
        /// VIew image file using the user defined viewer
        /// </summary>
        /// <param name="fileName">Image Filename to view</param>
        /// <param name="action">Block method execution until action performed</param>
        void ShowImage(string fileName, ImageViewerBehavior action = ImageViewerBehavior.Wait);
    }
}
