/*
 * Global command-line flags shared by every command: verbose, super verbose and debug.
 */
using Belmeto.CommandLine;

namespace BrisaLia.Tools.Configuration
{
    [CommandLineManager]
    public class BareAppOptions
    {
        /// <summary>
        /// Read-only for callers; the -d switch sets the protected TmpDebug that stands behind it.
        /// </summary>
        public bool Debug
        {
            get
            {
                return TmpDebug;
            }
        }

        [CommandLineOption( Name = "vv", Description = "Super verbose" )]
        public bool SuperVerbose{ get; set; }

        [CommandLineOption( Name = "v", Aliases = "verbose", Description = "Verbose Log" )]
        public bool Verbose{ get; set; }

        [CommandLineOption( Name = "d", Aliases = "debug", Description = "Debug Console" )]
        protected bool TmpDebug{ get; set; }
    }
}
