using System;
using log4net;

namespace Belmeto.Diagnostics {

    /// <summary>
    /// The overloads differ only by a leading bool, an ILog or a ConsoleColor. Their descriptions
    /// say incrementCounter controls whether CountShownMessages is increased, and that the color
    /// applies only when not writing through the log. Implementations must keep these argument
    /// orders distinct so overload resolution picks the intended method.
    /// </summary>
    public interface IConsoleMessage : ILimitedConsoleMessage {

        /// <summary>
        /// Write message to console with a specified color
        /// </summary>
        /// <param name="foregroundColor">Color to use to write</param>
        /// <param name="message">Message to write</param>
        void WriteLine(ConsoleColor foregroundColor, String message);

        /// <summary>
        /// Output a debug message
        /// </summary>
        /// <param name="log">An instance of a log4net.ILog</param>
        /// <param name="foregroundColor">Color to use to write</param>
        /// <param name="message">Message to write</param>
        void WriteLine(ILog log, ConsoleColor foregroundColor, String message);

        /// <summary>
        /// Output a debug message
        /// </summary>
        /// <param name="incrementCounter">increment CountShownMessages</param>
        /// <param name="log">An instance of a log4net.ILog</param>
        /// <param name="message">Message to write</param>
        void WriteLine(bool incrementCounter, ILog log, string message);

        /// <summary>
        /// Output a debug message
        /// </summary>
        /// <param name="incrementCounter">increment CountShownMessages</param>
        /// <param name="log">An instance of a log4net.ILog</param>
        /// <param name="foregroundColor">Color to use to write (if not using log)</param>
        /// <param name="message">Message to write</param>
        void WriteLine(bool incrementCounter, ILog log, ConsoleColor foregroundColor, String message);

        /// <summary>
        /// Output a debug message
        /// </summary>
        /// <param name="incrementCounter">increment CountShownMessages</param>
        /// <param name="message">Message to write</param>
        void WriteLine(bool incrementCounter, String message);

        /// <summary>
        /// Output a debug message
        /// </summary>
        /// <param name="incrementCounter">increment CountShownMessages</param>
        /// <param name="foregroundColor">Color to use to write (if not using log)</param>
        /// <param name="message">Message to write</param>
        void WriteLine(bool incrementCounter, ConsoleColor foregroundColor, String message);
    }
}
