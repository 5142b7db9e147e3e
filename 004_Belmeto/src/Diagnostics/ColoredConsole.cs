using System;
using System.Threading;

namespace Belmeto.Diagnostics
{
    /// <summary>
    /// Sets the console foreground colour until disposed, then restores the previous one:
    /// using (new ColoredConsole(ConsoleColor.Red)) Console.WriteLine("error");
    /// The shared console lock is held meanwhile, so log lines from other threads do not take the
    /// colour or split the output; nested instances on one thread are fine.
    /// </summary>
    public class ColoredConsole : IDisposable
    {
        private readonly ConsoleColor _previousColor;
        private bool _disposed;

        #region Constructors

        public ColoredConsole(ConsoleColor foregroundColor)
        {
            Monitor.Enter(CommonLockers.Console);
            _previousColor = Console.ForegroundColor;
            Console.ForegroundColor = foregroundColor;
        }

        #endregion

        #region Methods

        public static void Write(ConsoleColor foregroundColor, string message)
        {
            using (new ColoredConsole(foregroundColor))
            {
                Console.Write(message);
            }
        }

        public static void WriteLine(ConsoleColor foregroundColor, string message)
        {
            using (new ColoredConsole(foregroundColor))
            {
                Console.WriteLine(message);
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            Console.ForegroundColor = _previousColor;
            Monitor.Exit(CommonLockers.Console);
        }

        #endregion
    }
}
