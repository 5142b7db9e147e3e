/*
 * Abstract base for commands, carrying the shared command-line flags and a logger that derived
 * constructors replace.
 */
using System.Reflection;
using BrisaLia.Tools.Configuration;
using log4net;

namespace BrisaLia.Tools.Commands
{
    public abstract class BaseCommand : BareAppOptions
    {
        private static readonly Assembly EntryAssembly = Assembly.GetEntryAssembly();
        protected ILog Log = LogManager.GetLogger( "BaseCommand" );
    }
}
