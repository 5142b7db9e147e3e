/*
 * Global switches that every command inherits and that Program parses first to set up logging and
 * console output.
 */
using System;
using System.Diagnostics;
using log4net;
using Belmeto.CommandLine;

namespace BrisaLia.Tools.Configuration
{
	[CommandLineManager]
	public class BareAppOptions
	{
		#region Properties

		/// <summary>
		/// Read-only view of TmpDebug, which the -d/--debug option sets.
		/// </summary>
		public bool Debug { get { return TmpDebug; } }

		[CommandLineOption(Name = "vv", Description = "Super verbose")]
		public bool SuperVerbose { get; set; }

		[CommandLineOption(Name = "v", Aliases = "verbose", Description = "Verbose Log")]
		public bool Verbose { get; set; }

		[CommandLineOption(Name = "d", Aliases = "debug", Description = "Debug Console")]
		protected bool TmpDebug { get; set; }

		#endregion
	}
}
