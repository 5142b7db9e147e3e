/*
 * Runs a command-line network test. It loads the named RSA key pair, makes it the process default,
 * and then runs each test through a wrapper that counts successes and failures and reports them on
 * the console. The only test writes a small zip into a temporary file and uploads it as an
 * attachment, using an uploader built from the file-based default key pair. Any failed test sets
 * the process exit code to 1.
 */
namespace BrisaLia.Tools.Commands
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using BrisaLia.Cryptography;
    using BrisaLia.Tools.Diagnostics;

    using log4net;

    using Belmeto;
    using Belmeto.CommandLine;

    using RSAKeyPair = BrisaLia.Cryptography.RSAKeyPair;

    [CommandLineVerb("nettest")]
    [CommandLineManager(ApplicationName = "Basic network tests")]
    public class NetTestCommand : BaseCommand, IKeyNameOption
    {
        #region Public Properties

        [CommandLineOption(Name = "key", Description = "Crypto key name", MinOccurs = 0)]
        public string KeyName { get; set; }

        [CommandLineOption(Name = "keyPath", Description = "PEM file path", MinOccurs = 0)]
        public string KeyPath { get; set; }

        #endregion

        #region Constructors

        public NetTestCommand()
        {
            Log = LogManager.GetLogger("NetTestCommand");
        }

        #endregion

        #region Private Attributes

        /// <summary>
        /// Tallies test outcomes for one run; a nonzero Failed count decides the exit code and the
        /// final message.
        /// </summary>
        private class Counters
        {
            public int Failed { get; set; }
            public int Success { get; set; }
        }

        #endregion



        #region Private Methods

        [CommandLineAutorunMethod]
        void Run()
        {
            Console.WriteLine(string.Format("Network tests with {0}", KeyName));
            var key = RSAKeyPairFile.Load(KeyName);
            // The loaded pair becomes the default, which TestUpload later reads back through
            // RSAKeyPair.Default.
            RSAKeyPair.SetDefaultKeyPair(key);
            var counters = new Counters();

            Run(counters, "Upload test", TestUpload);

            // A single failed test is enough to report failure and exit with code 1.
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
        /// Runs one test and turns any exception into a failure count plus console output, so later
        /// tests still run and the caller only needs to check the counters.
        /// </summary>
        private void Run(Counters counters, string description, Action action)
        {
            try
            {
                action();

                counters.Success++;

                ToolConsole.DisplaySuccess(string.Format("{0} done.", description));
            }
            catch (Exception e)
            {
                counters.Failed++;

                ToolConsole.DisplayException(e);

                ToolConsole.DisplayError(string.Format("{0} failed!", description));
            }
        }

        void TestUpload()
        {
            using (var tf = new TempFile())
            {
                Log.DebugFormat("Create file {0}", tf.FileName);
                // FileUploader accepts only zip files, so the text goes into a zip entry (UTF-8
                // without a byte order mark, so each accented character takes more than one byte).
                using (var zip = new System.IO.Compression.ZipArchive(File.Create(tf.FileName), System.IO.Compression.ZipArchiveMode.Create))
                using (var entry = new StreamWriter(zip.CreateEntry("nettest.txt").Open())) entry.Write("Árvíztűrő Tükörfúrógép");
                // The using statements above have already disposed the archive, which writes the
                // finished zip and closes the file stream, so FileInfo sees the complete file and
                // its final length.
                var fileInfo = new FileInfo(tf.FileName);
                Log.Debug("Uploader test...");
                // The uploader needs the file-based form of the key pair, so any other default
                // pair throws here, and Run counts that as a failure.
                var pair = RSAKeyPair.Default as RSAKeyPairFile;
                if (pair == null) throw new Exception("Key must be file based!");
                var uploader = Uploader.CreateByTenant(pair, "00000000-0000-0000-0000-000000000000");
                uploader.Upload(fileInfo, FileType.Attachment);
            }
        }

        /// <summary>
        /// Checking the key options is handed to the shared configuration.
        /// </summary>
        [CommandLineValidation]
        void Validation()
        {
            BaseConfig.Instance.HandleKeyNameValidation(this);
        }

        #endregion        
    }
}
