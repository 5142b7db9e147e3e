namespace Belmeto.Data.Charts {

    /// <summary>
    /// Orientation type
    /// </summary>
    public enum Orientation {

        /// <summary>
        /// Horizontal orientation
        /// </summary>
        Horizontal,

        /// <summary>
        /// Vertical orientation
        /// </summary>
        Vertical
    }
}
