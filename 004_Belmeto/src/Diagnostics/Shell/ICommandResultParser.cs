namespace Belmeto.Diagnostics.Shell {

    /// <summary>
    /// Defines an interface to create ICommandResultParser
    /// </summary>
    public interface ICommandResultParser
    {
        /// <summary>
        /// Flag to check if object was parsed
        /// </summary>
        bool IsParsed { get; }

        /// <summary>
        /// Parse an instance of NCommandLineProcessRunner
        /// </summary>
        /// <param name="runner"></param>
        void Parse(NCommandLineProcessRunner runner);
    }
}
