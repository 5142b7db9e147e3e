using log4net;
using System;

namespace Belmeto.Diagnostics {

    /// <summary>
    /// Limited set of Console method available
    /// </summary>
    public interface ILimitedConsoleMessage {

        /// <summary>
        /// Write message to console
        /// </summary>
        /// <param name="message">Message to write</param>
        void WriteLine(String message);

        /// <summary>
        /// Output a debug message
        /// </summary>
        /// <param name="log">An instance of a log4net.ILog</param>
        /// <param name="message">Message to write</param>
        void WriteLine(ILog log, String message);
    }
}
