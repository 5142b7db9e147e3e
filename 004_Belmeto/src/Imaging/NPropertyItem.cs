/*
 * Builds and reads System.Drawing image property items. Create loads an embedded base64 image,
 * takes its first property item and rewrites its tag, type and payload. The string overload
 * encodes text as UTF-8 first. Reading fetches the item for a tag and decodes it as UTF-8 only
 * when it is typed as a string.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Belmeto.Imaging
{
    public class NPropertyItem
    {
        private const string DummyImageString =
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABAQAAAAA3bvkkAAAACXBIWXMAAAsTAAALEwEAmpwYAAAAIGNIUk0AAHolAACAgwAA+f8AAIDoAABSCAABFVgAADqXAAAXb9daH5AAAAAQSURBVHjaYvgPAAAA//8DAAEBAQDMYzPLAAAADXRFWHRBdXRob3IASGFyb2xkQ0KXvQAAAABJRU5ErkJggg==";

        /// <summary>
        /// Values mirror the property item type codes; String and ASCII are aliases for the same
        /// code 2.
        /// </summary>
        public enum PropertyTypes : short
        {
            Bytes = 1,
            String = 2,
            ASCII = 2,
            UInt16 = 3,
            UInt32 = 4,
            Int32 = 7
        }

        public static PropertyItem Create(NPropertyTag id, PropertyTypes type, string value)
        {
            return Create(id, type, Encoding.UTF8.GetBytes(value));
        }

        public static PropertyItem Create(NPropertyTag id, PropertyTypes type, byte[] value)
        {
            PropertyItem[] properties;
            // PropertyItem has no public constructor, so an item is taken from a freshly loaded
            // image.
            using (var image = GetDummyImage())
            {
                properties = image.PropertyItems;
            }

            // make sure, that we get a property item
            PropertyItem item = null;
            // An image without property items leaves item null, which is returned as is.
            if (properties.Length > 0)
            {
                item = properties[0];
                item.Id = (int) id;
                item.Type = (short) type;

                item.Value = value;
                // Len must match the payload's byte count; for the UTF-8 text "abc" both are 3.
                item.Len = value.Length;
            }

            return item;
        }

        public static string GetStringValue(NPropertyTag id, Image image)
        {
            // Any failure, such as the image lacking the requested tag, yields null rather than an
            // exception.
            try
            {
                return GetStringValue(image.GetPropertyItem((int) id));
            }
            catch
            {
                return null;
            }
        }

        private static Image GetDummyImage()
        {
            Image image;
            using (Stream stream = new MemoryStream(Convert.FromBase64String(DummyImageString)))
            {
                image = Image.FromStream(stream);
            }

            return image;
        }


        private static string GetStringValue(PropertyItem item)
        {
            // Items of other types, such as UInt16, or with zero length give null, so numeric tags
            // are never read as text.
            if (item.Type != (short) PropertyTypes.String || item.Len == 0)
            {
                return null;
            }

            return Encoding.UTF8.GetString(item.Value);
        }
    }
}
