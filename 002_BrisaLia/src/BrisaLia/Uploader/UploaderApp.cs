/*
 * Program entry point. Initialize prepares the path helper, parses the global flags into Defaults
 * and configures log4net. Main then sets up the default config and the ProgramData directory
 * provider, and lets CommandLineAutorun parse the full command line and run SingleUploader. Any
 * exception that reaches Main is shown and sets exit code 1.
 */
using System;
using System.Linq;
using BrisaLia.Tools;
using BrisaLia.Tools.Commands;
using BrisaLia.Tools.Configuration;
using BrisaLia.Tools.Diagnostics;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Belmeto.CommandLine;
using Belmeto.Configuration;
using Belmeto.Log4Net;
using Newtonsoft.Json;

namespace BrisaLia.Uploader
{
    internal class UploaderApp
    {
        /// <summary>
        ///     Application Options
        /// </summary>
        public static readonly BareAppOptions Options = new BareAppOptions();

        private static ILog Log;

        /// <summary>
        ///     Console Mode
        /// </summary>
        public static bool IsLogOnlyConsole
        {
            get
            {
                return LogManager.GetRepository().GetAppenders().All(a => a.GetType().Name == "LockColoredConsoleAppender");
            }
        }

        private static void Initialize( string[] args )
        {
            try
            {
                // The path helper must be ready before the log4net config path can be resolved. A
                // failure here ends the program with exit code 1, because this is the only step
                // whose exception is rethrown.
                PathHelper.Initialize( new string[0], ConfigFactory.ToolsDirChilds );
            }
            catch( Exception ex )
            {
                ToolConsole.DisplayException( ex );
                throw;
            }

            try
            {
                // Only the global flags are parsed here; the command's own options are parsed
                // later by CommandLineAutorun. A parse error is shown, but startup continues with
                // the defaults.
                var parser = new CommandLineParser( Options );
                parser.Parse( args, false );

                // Copying into Defaults lets ToolConsole and other helpers see the flags without
                // holding Options.
                Defaults.Verbose = Options.Verbose;
                Defaults.SuperVerbose = Options.SuperVerbose;
                Defaults.Debug = Options.Debug;
            }
            catch( Exception ex )
            {
                ToolConsole.DisplayException( ex );
            }

            try
            {
                // Configure Log4Net.
                var log4File = PathHelper.Exe.GetFilePath( "log4net.config" );
                var log4DebugFile = PathHelper.Exe.GetFilePath( "debug.log" );

                Log4ConfigHelper.ConfigureWatcher( log4File );

                // The detail log file is added only in debug mode.
                if( Defaults.Debug )
                    Log4ConfigHelper.ConfigureDetailLog( log4DebugFile );

                // Diagnostics log at Debug level with -d and at Warn level otherwise.
                Log4Helper.ConfigureDiag( Options.Debug ? Level.Debug : Level.Warn );
            }
            catch( Exception ex )
            {
                ToolConsole.DisplayException( ex );
            }

            Log = LogManager.GetLogger( "UploaderApp" );

            // The console-only check is done after log4net is configured, so it sees the real
            // appenders.
            Defaults.IsLogOnlyConsole = IsLogOnlyConsole;
        }

        private static void Main( string[] args )
        {
            try
            {
                Initialize( args );
                // Log is assigned only at the end of Initialize, so these lines run only after
                // Initialize has succeeded.
                Log.Debug( $"BrisaLia.Uploader {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}" );
                Log.Debug( Environment.CommandLine );
                Log.Debug( JsonConvert.SerializeObject( new{Defaults.Debug, Defaults.Verbose, Defaults.SuperVerbose}, Formatting.None ) );

                ConfigFactory.CreateDefault();
                DirProvider.SetProvider( new ProgramDataDirProvider() );

                var commandLine = new CommandLineAutorun( Environment.CommandLine, true, typeof( SingleUploader ) );
                // A failed command-line run becomes an exception here, which the catch below turns
                // into exit code 1.
                if( !commandLine.Success )
                {
                    throw new Exception( "Command line error!" );
                }
            }
            catch( Exception ex )
            {
                Environment.ExitCode = 1;

                ToolConsole.DisplayException( ex );
            }
        }
    }
}
