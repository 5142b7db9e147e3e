/*
 * Generates a new RSA key pair under a given name with a chosen bit size. It then prints where the
 * private and public key files were written, with their sizes.
 */
using System;
using log4net;
using Belmeto.CommandLine;
using BrisaLia.Cryptography;
using System.Security.Cryptography;
using BrisaLia.Tools.Diagnostics;
using Belmeto.Diagnostics;

namespace BrisaLia.Tools.Commands
{
	[CommandLineManager(ApplicationName = "Generate cryptographic keys")]
	[CommandLineVerb("keygen")]
	public class KeygenCommand : BaseCommand
	{
		#region CTR

		public KeygenCommand()
		{
			Log = LogManager.GetLogger(nameof(KeygenCommand));
		}
		
		#endregion
		
		#region Properties

		/// <summary>
		/// Passed to the generator to allow overwriting existing key files.
		/// </summary>
		[CommandLineOption(Name="f", Aliases="force", Description="Force overwrite files if exist")]
		public bool Force {
			get;
			set;
		}
		
		/// <summary>
		/// Bits for the generated RSA key; 2048 unless given.
		/// </summary>
		[CommandLineOption(Name="keysize", Description="Key size. Default is 2048")]
		public int KeySize { get; set; } = 2048;

		/// <summary>
		/// Required and positional (a remain option), so the name can be given without an option
		/// flag.
		/// </summary>
		[CommandLineOption(Name="key", Description="Crypto key name", MinOccurs=1, IsRemainOption=true)]
		public string KeyName {
			get;
			set;
		}
		#endregion
		
		#region Methods

		[CommandLineAutorunMethod]
		void Run()
		{
			Log.Debug($"Generating {KeySize} bit keys for {KeyName}");
            var keyPair = RSAUtilities.Generate(KeyName, Force, KeySize);

            // Skips the log line when every appender is the console one, so "Done." is not printed
            // twice.
            if (!ToolConsole.IsLogOnlyConsole) Log.Debug("Done.");

		    // DisplayPath refreshes each FileInfo before showing it, so the sizes printed are
		    // those of the files just written.
		    ToolConsole.DisplayPath("Private key", keyPair.Path.Private.File);
		    ToolConsole.DisplayPath("Public key", keyPair.Path.Public.File);
		    ColoredConsole.WriteLine(ConsoleColor.Green, "Done.");
		}

		[CommandLineValidation]
		void Validation()
		{
		}
		#endregion
	}
}
