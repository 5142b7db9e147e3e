/*
 * Shared upload flow for commands that send a file to the server. Validation resolves the key and
 * the tenant or city from the command line and configuration, checks that the input file exists
 * and that a private key is loaded. Run then checks that the file is a zip, picks an uploader by
 * tenant or by city, uploads the file and writes the server response as JSON to the result file.
 * Any failure in either step is also written to that file as an error before being rethrown.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Security.Cryptography.X509Certificates;
using BrisaLia.Cryptography;
using BrisaLia.Tools.Configuration;
using BrisaLia.Tools.Diagnostics;
using log4net;
using Newtonsoft.Json;
using Belmeto.CommandLine;
using Belmeto.Diagnostics;
using BrisaLia.Models;

namespace BrisaLia.Tools.Commands
{
	public abstract class UploadBaseCommand : BaseCommand, ITenantOption, IKeyNameOption
	{
		protected UploadBaseCommand()
		{
			Log = LogManager.GetLogger(nameof(UploadBaseCommand));
		}

		#region CommandLine parameters

		[CommandLineOption(Name = "city", Description="City", MinOccurs = 0)]
		public string City { get; set; }

		/// <summary>
		/// Positional arguments: the type is the first remaining argument and the file is the
		/// second.
		/// </summary>
		[CommandLineOption( Name = "i", Aliases = "input", Description = "file to upload", MinOccurs = 1, IsRemainOption = true, RemainIndex = 2)]
		public string FilePath { get; set; }

		[CommandLineOption( Name = "t", Aliases = "type", Description = "file type", MinOccurs = 1, IsRemainOption = true, RemainIndex = 1)]
		public FileType FileType { get; set; }

		[CommandLineOption(Name = "key", Description = "Crypto key name", MinOccurs = 0)]
		public string KeyName { get; set; }

		[CommandLineOption(Name = "keyPath", Description = "PEM file path", MinOccurs = 0)]
		public string KeyPath { get; set; }

		[CommandLineOption(Name = "result", Description = "Server response json filename", MinOccurs = 0)]
		public string ResponseOutput { get; set; }

		[CommandLineOption(Name = "tenant", Description = "Tenant GUID", MinOccurs = 0)]
		public string Tenant { get; set; }


		#endregion

		#region Own Properties

		/// <summary>
		/// Set only by Validation, so Run depends on Validation having run first.
		/// </summary>
		public FileInfo File { get; private set; }

		public Guid TenantGuid_
		{
			get;
			set;
		}

		public string TenantOrCity
		{
			get
			{
				return TenantGuid_ == Guid.Empty ? City : TenantGuid_.ToString("D");
			}
		}

		#endregion

		#region Methods

		protected virtual void Run()
		{
			// Removes the previous result file first, so a stale response cannot be mistaken for
			// this run's result.
			if (!string.IsNullOrWhiteSpace(ResponseOutput)) System.IO.File.Delete(ResponseOutput);
			try
			{
				var kp = RSAKeyPair.Default as RSAKeyPairFile;
				// Only file-based pairs carry the public thumbprint printed below.
				if (kp == null) throw new Exception("Key must be file based!");

				using (new ColoredConsole(ConsoleColor.DarkGray))
					Console.Write("Upload ");
				using (new ColoredConsole(ConsoleColor.Cyan))
					Console.Write(FilePath);
				using (new ColoredConsole(ConsoleColor.DarkGray))
					Console.Write(" with key ");
				using (new ColoredConsole(ConsoleColor.White))
					Console.Write(KeyName);
				using (new ColoredConsole(ConsoleColor.DarkGray))
					Console.Write(" [");
				using (new ColoredConsole(ConsoleColor.Yellow))
					Console.Write(kp.Path.Public.Thumbprint);
				using (new ColoredConsole(ConsoleColor.DarkGray))
					Console.Write("] ");
				using (new ColoredConsole(ConsoleColor.DarkGray))
					Console.Write(", tenant ");
				using (new ColoredConsole(ConsoleColor.White))
					Console.Write(TenantOrCity);
				using (new ColoredConsole(ConsoleColor.DarkGray))
					Console.WriteLine("...");

				FileUploader.AssertZipFile(File.FullName);

				// Guid.Empty means city mode, so TenantOrCity passes the city name here and the
				// tenant GUID string otherwise.
				var uploader = TenantGuid_ == Guid.Empty
					? Uploader.CreateByCity(kp, TenantOrCity)
					: Uploader.CreateByTenant(kp, TenantOrCity);

				var response = uploader.Upload(File, FileType);
				WriteResult(response);
				ToolConsole.DisplaySuccess("Done.");
			}
			catch (ServerException ex)
			{
				// For server errors the inner exception's message is the detail; everything still
				// propagates to the caller.
				WriteResult(
					ex.Message,
					ex.InnerException?.Message ?? "No detail.");
				throw;
			}
			catch (Exception ex)
			{
				WriteResult(
					ex.Message,
					Debug ? ex.StackTrace : "No detail.");
				throw;
			}
		}

		protected virtual void Validation()
		{
			try
			{
				// Key resolution comes first, because the private-key check below reads the
				// default key it sets.
				BaseConfig.Instance.HandleKeyNameValidation(this);
				BaseConfig.Instance.HandleTenantValidation(this);
				File = new FileInfo(FilePath);
				if (!File.Exists) throw new FileNotFoundException("File does not exist!", File.FullName);
				RSAKeyPair.Default.AssertPrivate();
			}
			catch (Exception ex)
			{
				// A check that fails before Run leaves its error in the result file too.
				WriteResult(ex.Message, Debug ? ex.StackTrace : "No detail.");
				throw;
			}
		}

		private void WriteResult(string message, string messageDetail)
		{
			WriteResult(new ErrorResponse(message, messageDetail));
		}

		/// <summary>
		/// Does nothing without a result file. A write or serialization failure is reported and
		/// sets exit code 2 instead of throwing.
		/// </summary>
		private void WriteResult(object response)
		{
			if (!string.IsNullOrWhiteSpace(ResponseOutput))
			{
				try
				{
					var json = JsonConvert.SerializeObject(response);
					Log.Debug($"Write to {ResponseOutput}:\n{json}");
					System.IO.File.WriteAllText(ResponseOutput, json);
				}
				catch (Exception ex)
				{
					ToolConsole.DisplayException(ex, colorize: true);
					Environment.ExitCode = 2;
				}
			}
		}
		#endregion
	}
}
