using System;

namespace Belmeto.Imaging {

    /// <summary>
    /// Defines what operation should be performed by an <see cref="IImageViewer"/>
    /// </summary>
    [Flags()]
    public enum ImageViewerBehavior {

        /// <summary>
        /// Do nothing
        /// </summary>
        None = 0,

        /// <summary>
        /// Implies an infinite wait for image viewer closing
        /// </summary>
        Wait = 1,

        /// <summary>
        /// Delete file after image viewing ends
        /// </summary>
        Delete = 2,

        /// <summary>
        /// Block flux until an image viewer is closed and delete file after viewing
        /// </summary>
        WaitAndDelete = Wait | Delete
    }
}
