/*
 * Entry point of the command-line tool. It sets up paths, parses the global switches into Options
 * and copies them into Defaults, then configures log4net. Afterwards it hands the full command
 * line to CommandLineAutorun with the five available command types. Any escaping exception is
 * displayed and sets exit code 1.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using BrisaLia.Cryptography;
using BrisaLia.Tools.Configuration;
using System.Runtime.Remoting;
using Newtonsoft.Json;
using log4net;
using BrisaLia.Tools.Diagnostics;
using Belmeto.CommandLine;
using Belmeto.Configuration;
using Belmeto.Diagnostics;
using Belmeto.Log4Net;
using BrisaLia.Tools.Commands;
using log4net.Core;
using BrisaLia;
using System.Security;

namespace BrisaLia.Tools
{
	public class Program
	{
		/// <summary>
		/// Holds only the global switches; the per-command options are parsed later by
		/// CommandLineAutorun.
		/// </summary>
		public static readonly BareAppOptions Options = new BareAppOptions();
		static ILog Log;

		#region Methods

		static void Initialize(string[] args)
		{
			try
			{
				PathHelper.Initialize(new string[] { }, ConfigFactory.ToolsDirChilds);
			}
			catch (Exception ex)
			{
				ToolConsole.DisplayException(ex);
				// Path setup failure is fatal: the rest of startup resolves files relative to the
				// exe path, so Main ends with exit code 1.
				throw;
			}

			//	Parse command line
			try
			{
				CommandLineParser parser = new CommandLineParser(Options);
				// This first pass reads only the global flags, and copying them into Defaults lets
				// ToolConsole honour them.
				parser.Parse(args, false);

				Defaults.Verbose = Options.Verbose;
				Defaults.SuperVerbose = Options.SuperVerbose;
				Defaults.Debug = Options.Debug;
			}
			catch (Exception ex)
			{
				// A parse error here is shown but not fatal; startup continues with the defaults.
				ToolConsole.DisplayException(ex);
			}

			//	Configure Logger
			try
			{
				string logConfigPath = PathHelper.Exe.GetFilePath("log4net.config");
				string debugLogPath = PathHelper.Exe.GetFilePath("debug.log");

				Log4ConfigHelper.ConfigureWatcher(logConfigPath);
				if (Defaults.Debug)
					Log4ConfigHelper.ConfigureDetailLog(debugLogPath);
				// Diagnostic output is at Debug level with -d and at Warn level otherwise.
				Log4Helper.ConfigureDiag(Options.Debug ? Level.Debug : Level.Warn);
			}
			catch (Exception ex)
			{
				ToolConsole.DisplayException(ex);
			}

			// Log is assigned only here, so Main must call Initialize before its first Log use.
			Log = LogManager.GetLogger(nameof(Program));

			Defaults.IsLogOnlyConsole = ToolConsole.IsLogOnlyConsole;
		}

		static void Main(string[] args)
		{
			try
			{
				Initialize(args);
				Log.Debug($"{nameof(BrisaLia)}.{nameof(BrisaLia.Tools)} {Assembly.GetExecutingAssembly().GetName().Version}");
				Log.Debug(Environment.CommandLine);
				Log.Debug(JsonConvert.SerializeObject(new
				{
					Debug = Defaults.Debug,
					Verbose = Defaults.Verbose,
					SuperVerbose = Defaults.SuperVerbose
				}, Formatting.None));
				// Configuration and the data directory provider are set before any command runs,
				// because command validation reads BaseConfig and the key store.
				ConfigFactory.CreateDefault();
                DirProvider.SetProvider(new ProgramDataDirProvider());

                CommandLineAutorun cla = new CommandLineAutorun(
					Environment.CommandLine,
					writeLogo: true,
					availableCommands: new[]
					{
						typeof(KeygenCommand),
						typeof(KeyListCommand),
						typeof(KeyTestCommand),
						typeof(NetTestCommand),
						typeof(UploadCommand)
					}
				);
				// A failed command-line run is turned into an exception, so it takes the same
				// exit-code-1 path below.
				if (!cla.Success)
				{
					throw new Exception("Command line error!");
				}
			}
			catch (Exception ex)
			{
				Environment.ExitCode = 1;
				ToolConsole.DisplayException(ex);
			}
		}

		#endregion
	}
}
