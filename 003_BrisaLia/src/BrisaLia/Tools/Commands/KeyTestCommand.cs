/*
 * Runs four cryptographic self-tests against the resolved key and reports each one as a pass or a
 * failure. Validation resolves the key through BaseConfig, which sets RSAKeyPair.Default. The
 * tests then read RSAKeyPair.Default, except for one signing test, which uses the built-in
 * application key. A shared counter records outcomes, and any failure makes the process exit code
 * 1.
 */
using System;
using System.Linq;
using log4net;
using Belmeto.CommandLine;
using System.Security.Cryptography;
using System.IO;
using BrisaLia.Cryptography;
using BrisaLia.Tools.Configuration;
using BrisaLia.Tools.Diagnostics;
using BrisaLia.Models;

namespace BrisaLia.Tools.Commands
{
	[CommandLineVerb("keytest")]
	[CommandLineManager(ApplicationName = "Basic cryptographic tests")]
	public class KeyTestCommand : BaseCommand, IKeyNameOption
	{
		#region CTR

		public KeyTestCommand()
		{
			Log = LogManager.GetLogger(nameof(KeyTestCommand));
		}

		#endregion

		#region Properties
		[CommandLineOption(Name="key", Description="Crypto key name", MinOccurs=0)]
		public string KeyName { get; set; }

		[CommandLineOption(Name = "keyPath", Description = "PEM file path", MinOccurs= 0)]
		public string KeyPath { get; set; }
		#endregion

		#region Methods

		[CommandLineAutorunMethod]
		private void Run()
		{
			// KeyName here is the value after validation, so it can be a name filled in from
			// configuration or from the store.
			Console.WriteLine($"Cryptographic tests for {KeyName}");

			var counters = new Counters();
			Run(counters, "Encrypt/Decrypt test", TestSimpleEncryptDecrypt);
			Run(counters, "Application Key Sign Test", TestAppKeySigning);
			Run(counters, "User Key Sign Test", TestUserKeySigning);
			Run(counters, "FileSigner Test", TestFileSigner);

			if (counters.Failed > 0)
			{
				ToolConsole.DisplayError("Tests failed!.");
				Environment.ExitCode = 1;
			}
			else
			{
				ToolConsole.DisplaySuccess("Done.");
			}
		}

		/// <summary>
		/// Catches and counts each test's exception rather than rethrowing it, so a failing test
		/// does not stop the tests after it.
		/// </summary>
		private void  Run(Counters counters, string description, Action action)
		{
			try
			{
				action();
				counters.Success++;
				ToolConsole.DisplaySuccess($"{description} done.");
			}
			catch (Exception e)
			{
				counters.Failed++;
				ToolConsole.DisplayException(e);
				ToolConsole.DisplayError($"{description} failed!");
			}
		}

		/// <summary>
		/// Uses the built-in application key instead of the user's key; TestSigning throws if it is
		/// null.
		/// </summary>
		void TestAppKeySigning()
		{
			TestSigning(RSAInternalKeyFactory.ApplicationKeyPair);
		}

		/// <summary>
		/// Writes known text to a temporary file, then exercises both the in-memory signature text
		/// and the written signature file with the default key. The signature file is deleted by
		/// hand, while the temp file goes when the using block disposes it.
		/// </summary>
		void TestFileSigner()
		{
			using (var tempFile = new Belmeto.TempFile())
			{
				Log.Debug($"Create file {tempFile.FileName}");
				File.WriteAllText(tempFile.FileName, "Árvíztűrő Tükörfúrógép");

				Log.Debug("Get signature file...");
				var fs = new FileSigner(tempFile.FileName);
				var sigText = fs.GetSignatureText(RSAKeyPair.Default);
				Log.Debug(sigText);

				var fileInfo = fs.WriteSignature(RSAKeyPair.Default);
				Log.Debug(File.ReadAllText(fileInfo.FullName));
				fileInfo.Delete();
			}
		}

		/// <summary>
		/// Requires both halves, since signing needs the private key and verification needs the
		/// public key.
		/// </summary>
		void TestSigning(RSAKeyPair keyPair)
		{
			if (keyPair == null) throw new ArgumentNullException(nameof(keyPair));
			keyPair.AssertPrivate();
			keyPair.AssertPublic();

			var testString = "Árvíztűrő Tükörfúrógép";
			var testData = System.Text.Encoding.UTF8.GetBytes(testString);

			var hash = Hasher.ComputeHash(testData);

			var signature = keyPair.Sign(testData);
			Log.Debug($"Signed hash: {signature.ToHexString()}");

			if (!keyPair.VerifyData(testData, signature)) throw new Exception("Verify Data error!");
			Log.Debug("VerifyData success");
			Log.Debug($"Content hash: {hash.ToHexString()}");

			// Checks the precomputed hash against the same signature; this passes only if
			// Hasher.ComputeHash yields the digest that Sign used.
			if (!keyPair.VerifyHash(hash, signature)) throw new Exception("Verify Hash error!");
			Log.Debug("VerifyHash success");
		}

		void TestSimpleEncryptDecrypt()
		{
			var keyPair = RSAKeyPair.Default;

			// Debug.Assert is compiled only into debug builds; in a release build a null key
			// surfaces as an exception that the Run helper counts as a failure.
			System.Diagnostics.Debug.Assert(keyPair != null, "keyPair != null");
			var isOAEP = true;
			var original = System.Text.Encoding.UTF8.GetBytes("Alibaba");
			System.Diagnostics.Debug.Assert(keyPair.PublicRSA != null, "keyPair.PublicRSA != null");
			// The same OAEP flag must be used for both encryption and decryption, or decryption
			// fails.
			var encrypted = keyPair.PublicRSA.Encrypt(original, isOAEP);
			System.Diagnostics.Debug.Assert(keyPair.PrivateRSA != null, "keyPair.PrivateRSA != null");
			var decrypted = keyPair.PrivateRSA.Decrypt(encrypted, isOAEP);
			Log.Debug("Original : " + original.ToHexString());
			Log.Debug("Encrypted: " + encrypted.ToHexString());
			Log.Debug("Decrypted: " + decrypted.ToHexString());

			if (!decrypted.SequenceEqual(original))
			{
				throw new Exception("Encrypt/Decrypt error! Sequences are not equal!");
			}
		}

		void TestUserKeySigning()
		{
			TestSigning(RSAKeyPair.Default);
		}

		[CommandLineValidation]
		void Validation()
		{
			BaseConfig.Instance.HandleKeyNameValidation(this);
		}
		#endregion

		#region Nested

		/// <summary>
		/// Mutable tally shared across all four Run calls.
		/// </summary>
		class Counters
		{
			public int Failed { get; set; }
			public int Success { get; set; }
		}

		#endregion
	}
}
