/*
 * Console and log output helpers shared by the commands and Program. They colour messages and
 * unwrap exception chains, and they avoid logging what the console already shows when the only log
 * appenders are console appenders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Belmeto.Diagnostics;

namespace BrisaLia.Tools.Diagnostics
{
	class ToolConsole
	{
		static readonly ILog Log = LogManager.GetLogger(nameof(ToolConsole));

		public static bool IsLogOnlyConsole
		{
			get
			{
				// True when every appender is the colored console one, and also when there are no
				// appenders at all, since All on an empty sequence is true.
				return LogManager.GetRepository().GetAppenders().All(a => a.GetType().Name == "LockColoredConsoleAppender");
			}
		}

		public static void DisplayError(string message)
		{
			ColoredConsole.WriteLine(ConsoleColor.Red, message);
		}

		public static void DisplayException(Exception ex)
		{
			DisplayException(ex, true);
		}

		public static void DisplayException(Exception ex, bool colorize)
		{
			DisplayException(ex, colorize, Console.Error);
		}

		public static void DisplayException(Exception ex, bool colorize, TextWriter writer)
		{
			// Walks the InnerException chain and prints every level, outermost first.
			while (ex != null)
			{
				//	Log
				if (!IsLogOnlyConsole)
				{
					Log.Error($"{ex.GetType()}: {ex.Message}", Defaults.Debug ? ex : null);
				}

				//	Console
				if (ex is TargetInvocationException && ex.InnerException != null)
				{
					DisplayException(ex.InnerException, colorize, writer);
					return;
				}

				if (Defaults.Debug)
				{
					// A null in a using statement is allowed and disposes nothing, so colorize
					// false simply writes uncoloured text.
					using (colorize ? new ColoredConsole(ConsoleColor.Gray) : null)
					{
						writer.Write(ex.GetType().Name + ": ");
					}
				}
				using (colorize ? new ColoredConsole(ConsoleColor.Red) : null)
				{
					writer.WriteLine(ex.Message);
				}

				if (Defaults.Verbose)
				{
					using (colorize ? new ColoredConsole(ConsoleColor.DarkGray) : null)
					{
						writer.WriteLine(ex.StackTrace);
					}
				}

				ex = ex.InnerException;
			}
		}

		public static void DisplayPath(string key, FileInfo file)
		{
			// Refresh makes Exists and Length reflect the file as it is now rather than when the
			// FileInfo was created.
			file.Refresh();
			using (new ColoredConsole(ConsoleColor.Gray)) { Console.Write($"{key}: "); }
			using (new ColoredConsole(ConsoleColor.Cyan)) { Console.Write(file.FullName); }
			if (file.Exists)
			{
				using (new ColoredConsole(ConsoleColor.Gray))
				{
					Console.Write(" [");
					using (new ColoredConsole(ConsoleColor.DarkYellow)) { Console.Write($"{file.Length}"); }
					Console.Write("]");
				}
			}
			Console.WriteLine();
			if (Defaults.Verbose && file.Exists)
			{
				// Verbose mode dumps the whole file content.
				using (new ColoredConsole(ConsoleColor.DarkGray)) { Console.WriteLine(File.ReadAllText(file.FullName)); }
			}
		}

		public static void DisplaySuccess(string message)
		{
			ColoredConsole.WriteLine(ConsoleColor.Green, message);
		}
	}
}
