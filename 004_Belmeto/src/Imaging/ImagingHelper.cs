/*
 * Returns the file extension for an image format, taken from the first pattern listed by the
 * matching GDI+ encoder, or null when no encoder matches.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Belmeto.Imaging {
    internal class ImagingHelper {
        public static string GetDefaultFilenameExtension(ImageFormat format) {
            var filenameExtensions = ImageCodecInfo.GetImageEncoders()
                .FirstOrDefault(x => x.FormatID == format.Guid)
                ?.FilenameExtension
                ?.Split(';');
            var first = filenameExtensions?.FirstOrDefault();
            if(!string.IsNullOrEmpty(first)) {
                // Turns a pattern such as "*.PNG" into ".PNG", keeping the encoder's letter case.
                first = Path.GetExtension(first);
            }

            return first;
        }
    }
}
