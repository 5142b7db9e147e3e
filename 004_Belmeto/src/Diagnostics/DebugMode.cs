namespace Belmeto.Diagnostics {

    /// <summary>
    /// Define debug mode behavior
    /// </summary>
    public enum DebugMode {

        /// <summary>
        /// Automatic set debug mode according to existence of a debugger
        /// </summary>
        Auto,

        /// <summary>
        /// Disabled debug functionality
        /// </summary>
        Disabled,

        /// <summary>
        /// Enable debug functionality
        /// </summary>
        Enabled
    }
}
