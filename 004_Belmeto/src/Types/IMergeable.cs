namespace Belmeto.Types {

    /// <summary>
    /// Represents objects that can be merged with other instance of same type
    /// or with a base object under the caller instance
    /// </summary>
    public interface IMergeable {

        /// <summary>
        /// Merge caller object with the instance passed as parameter
        /// </summary>
        /// <param name="source"></param>
        void Merge(object source);
    }
}
