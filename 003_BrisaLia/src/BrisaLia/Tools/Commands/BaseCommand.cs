/*
 * Abstract base for the tool's command classes. Each command inherits the shared verbose and debug
 * switches from BareAppOptions and gets a log4net logger, which subclass constructors replace with
 * their own.
 */
using Newtonsoft.Json;
using Belmeto.CommandLine;
using System.Runtime.Remoting;
using System.Reflection;
using BrisaLia.Cryptography;
using log4net;
using Belmeto.Configuration;
using Belmeto;
using BrisaLia;
using BrisaLia.Tools.Configuration;

namespace BrisaLia.Tools.Commands
{
	public abstract class BaseCommand : BareAppOptions
	{
		static readonly Assembly EntryAssembly = Assembly.GetEntryAssembly();

		protected ILog Log = LogManager.GetLogger(nameof(BaseCommand));

		#region CTR

		protected BaseCommand() { }

		#endregion
	}
}
