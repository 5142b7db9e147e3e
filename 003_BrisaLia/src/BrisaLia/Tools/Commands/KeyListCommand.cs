/*
 * Prints every file-based key pair found in the key store. For each pair it shows the key name,
 * then the file and thumbprint of whichever private and public halves are present, and finally the
 * total.
 */
using System;
using log4net;
using System.Linq;
using Belmeto.CommandLine;
using System.Collections.Generic;
using System.Security.Cryptography;
using Belmeto.Diagnostics;
using BrisaLia.Cryptography;
using BrisaLia.Tools.Configuration;
using BrisaLia.Tools.Diagnostics;
using BrisaLia.Models;

namespace BrisaLia.Tools.Commands
{
	[CommandLineManager(ApplicationName = "List keys")]
	[CommandLineVerb("keylist")]
	public class KeyListCommand : BaseCommand
	{
		#region CTR

		public KeyListCommand()
		{
			Log = LogManager.GetLogger(nameof(KeyListCommand));
		}
		
		#endregion

		#region Methods

		[CommandLineAutorunMethod]
		void Run()
		{
			// OfType drops pairs that are not RSAKeyPairFile, so those are neither printed nor
			// counted in the final total.
			var keyList = KeyPairList.Create<KeyPairList>().OfType<RSAKeyPairFile>().ToArray();
			foreach (var kp in keyList)
			{
				ColoredConsole.Write(ConsoleColor.Gray, "Key ");
				ColoredConsole.WriteLine(ConsoleColor.Yellow, kp.Name);

				// Either half may be missing, for example in a store holding only a public key, so
				// each half is shown only when present.
				if (kp.PrivateRSA != null)
				{
					ColoredConsole.Write(ConsoleColor.Gray, "  Private key   ");
					ColoredConsole.WriteLine(ConsoleColor.Cyan, $"{kp.Path.Private.File}");
					ColoredConsole.Write(ConsoleColor.DarkGray, "                ");
					ColoredConsole.WriteLine(ConsoleColor.DarkGreen, $"{kp.Path.Private.Thumbprint}");
				}

				if (kp.PublicRSA != null)
				{
					ColoredConsole.Write(ConsoleColor.Gray, "  Public key    ");
					ColoredConsole.WriteLine(ConsoleColor.Cyan, $"{kp.Path.Public.File}");
					ColoredConsole.Write(ConsoleColor.Gray, "                ");
					ColoredConsole.WriteLine(ConsoleColor.Green, $"{kp.Path.Public.Thumbprint}");
				}

				ColoredConsole.WriteLine(ConsoleColor.Gray, "");
			}
			Console.WriteLine($"{keyList.Length} keys found.");
		}

		/// <summary>
		/// Empty on purpose: listing needs no key or tenant resolution.
		/// </summary>
		[CommandLineValidation]
		void Validation()
		{
		}
		
		#endregion
	}
}
