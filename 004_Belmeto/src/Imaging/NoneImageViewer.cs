/*
 * Viewer that shows nothing and only deletes the file when the Delete behaviour is requested.
 */
using System.IO;

namespace Belmeto.Imaging
{
    class NoneImageViewer: IImageViewer
    {
        #region IImageViewer Members

        public bool SupportDeletedFile
        {
            get { return true; }
        }

        public void ShowImage(string fileName, ImageViewerBehavior action = ImageViewerBehavior.Wait)
        {           
            // Delete is tested as a flag, so it still applies when combined with other behaviour
            // bits.
            if (action.HasFlag(ImageViewerBehavior.Delete))
            {
                File.Delete(fileName);
            }
            
        }

        #endregion
    }
}
