namespace Belmeto.Imaging
{
    /// <summary>
    /// GDI+ image property tag ids (PropertyItem.Id).
    /// </summary>
    public enum NPropertyTag
    {
        /// <summary>
        /// EXIF UserComment, free text of the image's author.
        /// </summary>
        ExifUserComment = 0x9286
    }
}
