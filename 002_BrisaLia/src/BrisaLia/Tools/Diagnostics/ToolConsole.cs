/*
 * Console helpers for errors, success messages and file paths, each drawn in its own colour with
 * ColoredConsole. How much detail appears depends on Defaults.Debug and Defaults.Verbose, which
 * UploaderApp sets from the parsed flags. Exceptions are also sent to log4net unless every
 * appender is the colored console one, so the same message is not printed twice.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Core;
using Belmeto.Configuration;
using Belmeto.Diagnostics;
using Belmeto.Log4Net;

namespace BrisaLia.Tools.Diagnostics
{
    internal class ToolConsole
    {
        private static readonly ILog Log = LogManager.GetLogger( "ToolConsole" );

        /// <summary>
        ///     Console Mode
        /// </summary>
        public static bool IsLogOnlyConsole
        {
            get
            {
                // All returns true on an empty list, so having no appenders also counts as
                // console-only.
                return LogManager.GetRepository().GetAppenders().All(a => a.GetType().Name == "LockColoredConsoleAppender");
            }
        }

        public static void DisplayError( string message )
        {
            ColoredConsole.WriteLine( ConsoleColor.Red, message );
        }

        /// <summary>
        /// Walks the InnerException chain and prints every message in turn, adding the type name in
        /// debug mode and the stack trace in verbose mode.
        /// </summary>
        public static void DisplayException( Exception ex, bool colorize, TextWriter writer )
        {
            for( ; ex != null; ex = ex.InnerException )
            {
                if( !IsLogOnlyConsole )
                {
                    // The exception object is attached only in debug mode, so only then does the
                    // log get its stack trace.
                    Log.Error( $"{ex.GetType()}: {ex.Message}", Defaults.Debug ? ex : null );
                }

                // A TargetInvocationException with an inner exception is skipped in the output.
                // The method recurses into the inner exception and returns, so that exception's
                // chain is printed only once.
                if( ex is TargetInvocationException )
                {
                    if( ex.InnerException != null )
                    {
                        DisplayException( ex.InnerException, colorize, writer );
                        return;
                    }
                }

                if( Defaults.Debug )
                {
                    // A null resource in using is allowed and simply skips disposal, so colorize
                    // false writes plain text.
                    using( colorize ? new ColoredConsole( ConsoleColor.Gray ) : null )
                    {
                        writer.Write( ex.GetType().Name + ": " );
                    }
                }

                using( colorize ? new ColoredConsole( ConsoleColor.Red ) : null )
                {
                    writer.WriteLine( ex.Message );
                }

                if( Defaults.Verbose )
                {
                    using( colorize ? new ColoredConsole( ConsoleColor.DarkGray ) : null )
                    {
                        writer.WriteLine( ex.StackTrace );
                    }
                }
            }
        }

        /// <summary>
        /// Defaults the writer to standard error.
        /// </summary>
        public static void DisplayException( Exception ex, bool colorize )
        {
            DisplayException( ex, colorize, Console.Error );
        }

        public static void DisplayException( Exception ex )
        {
            DisplayException( ex, true );
        }

        public static void DisplayPath( string key, FileInfo file )
        {
            // Refresh re-reads the file state, so Exists and Length reflect the disk now rather
            // than when the FileInfo was created.
            file.Refresh();

            using( new ColoredConsole( ConsoleColor.Gray ) )
            {
                Console.Write( $"{key}: " );
            }

            using( new ColoredConsole( ConsoleColor.Cyan ) )
            {
                Console.Write( file.FullName );
            }

            if( file.Exists )
            {
                using( new ColoredConsole( ConsoleColor.Gray ) )
                {
                    Console.Write( " [" );

                    using( new ColoredConsole( ConsoleColor.DarkYellow ) )
                    {
                        // The length is in bytes, giving for example "Config: C:\data\a.json
                        // [120]".
                        Console.Write( $"{file.Length}" );
                    }

                    Console.Write( "]" );
                }
            }

            Console.WriteLine();

            if( Defaults.Verbose && file.Exists )
            {
                using( new ColoredConsole( ConsoleColor.DarkGray ) )
                {
                    // In verbose mode the whole file is read as text, when it exists.
                    Console.WriteLine( File.ReadAllText( file.FullName ) );
                }
            }
        }

        public static void DisplaySuccess( string message )
        {
            ColoredConsole.WriteLine( ConsoleColor.Green, message );
        }
    }
}
