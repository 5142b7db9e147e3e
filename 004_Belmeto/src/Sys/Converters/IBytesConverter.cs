namespace Belmeto.Sys.Converters
{
    /// <summary>
    /// Represents objects that can convert an object to an array of bytes and viceversa
    /// </summary>
    public interface IBytesConverter<T>
    {
        /// <summary>
        /// Convert an array of bytes to <see cref="T"/> object
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        T FromBytes(byte[] data);

        /// <summary>
        /// Convert <see cref="T"/> object to byte array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        byte[] ToBytes(T data);
    }
}
