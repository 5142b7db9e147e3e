using log4net;

namespace Belmeto.Configuration {

    /// <summary>
    /// Standard Option interface representing a very common profile of command line tool
    /// </summary>
    public interface IStandardOptions {

        /// <summary>
        /// if true additional debug information are printed
        /// </summary>
        bool Debug { get; }

        /// <summary>
        /// if true additional information are printed
        /// </summary>
        bool Verbose { get; }
    }
}
