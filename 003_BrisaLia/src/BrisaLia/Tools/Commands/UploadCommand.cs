/*
 * Concrete "upload" verb: it only marks the inherited Run and Validation with the autorun and
 * validation attributes, so the whole flow lives in UploadBaseCommand.
 */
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
	[CommandLineVerb("upload")]
	[CommandLineManager(ApplicationName = "Upload file")]
	public class UploadCommand : UploadBaseCommand
	{
		public UploadCommand()
		{
			Log = LogManager.GetLogger(nameof(UploadCommand));
		}

		[CommandLineAutorunMethod]
		protected override void Run()
		{
			base.Run();
		}

		[CommandLineValidation]
		protected override void Validation()
		{
			base.Validation();
		}
	}
}
