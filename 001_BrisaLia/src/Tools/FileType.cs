namespace BrisaLia.Tools
{
    /// <summary>
    /// Kind of an uploaded file; its lowercase name is the type segment of the upload URL.
    /// </summary>
    public enum FileType
    {
        Attachment
    }
}
