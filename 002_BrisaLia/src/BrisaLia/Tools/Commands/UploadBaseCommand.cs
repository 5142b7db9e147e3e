/*
 * Shared upload command. Validation fills and checks the key and tenant options through
 * BaseConfig, then checks that the input file exists and that the default key has a private part.
 * Run prints a summary, checks the archive, uploads it with a city- or tenant-based Uploader, and
 * writes the server response as JSON to the optional result file. Both methods write any error
 * they catch into that file as an ErrorResponse and rethrow it. Run depends on Validation having
 * run first, because File and the default key pair are set there.
 */
using System;
using System.IO;
using BrisaLia.Cryptography;
using BrisaLia.Models;
using BrisaLia.Tools.Diagnostics;
using log4net;
using Belmeto.CommandLine;
using Belmeto.Diagnostics;
using Newtonsoft.Json;

namespace BrisaLia.Tools.Commands
{
    public abstract class UploadBaseCommand: BaseCommand, ITenantOption, IKeyNameOption
    {
        protected UploadBaseCommand()
        {
            // Base constructors run first, so this replaces the BaseCommand logger, and a derived
            // constructor can replace it again.
            Log = LogManager.GetLogger( "UploadBaseCommand" );
        }

        /// <summary>
        /// Optional; a blank value may be filled from BaseConfig, and exactly one of city or tenant
        /// must remain.
        /// </summary>
        [CommandLineOption( Name = "city", Description = "City", MinOccurs = 0 )]
        public string City{ get; set; }

        /// <summary>
        /// Built from FilePath in Validation; Run reads it, so Run fails if Validation did not run.
        /// </summary>
        public FileInfo File{ get; private set; }

        /// <summary>
        /// By the RemainIndex values, the file type comes before the file path among the remaining
        /// positional arguments.
        /// </summary>
        [CommandLineOption( Name = "i", Aliases = "input", Description = "file to upload",
             MinOccurs = 1, IsRemainOption = true, RemainIndex = 2 )]
        public string FilePath{ get; set; }

        [CommandLineOption( Name = "t", Aliases = "type", Description = "file type",
             MinOccurs = 1, IsRemainOption = true, RemainIndex = 1 )]
        public FileType FileType{ get; set; }

        [CommandLineOption( Name = "key", Description = "Crypto key name", MinOccurs = 0 )]
        public string KeyName{ get; set; }

        [CommandLineOption( Name = "keyPath", Description = "PEM file path", MinOccurs = 0 )]
        public string KeyPath{ get; set; }

        /// <summary>
        /// When blank, no result file is written at all.
        /// </summary>
        [CommandLineOption( Name = "result", Description = "Server response json filename", MinOccurs = 0 )]
        public string ResponseOutput{ get; set; }

        [CommandLineOption( Name = "tenant", Description = "Tenant GUID", MinOccurs = 0 )]
        public string Tenant{ get; set; }

        /// <summary>
        /// Set by HandleTenantValidation; Empty selects city mode.
        /// </summary>
        public Guid TenantGuid_ { get; set; }

        public string TenantOrCity
        {
            get
            {
                return TenantGuid_ == Guid.Empty ? City : TenantGuid_.ToString( "D" );
            }
        }

        protected virtual void Run()
        {
            // Removing the old result first means a file left over from an earlier run cannot be
            // mistaken for this run's outcome. File.Delete does not fail when the file is absent.
            if (!string.IsNullOrWhiteSpace(ResponseOutput))
                System.IO.File.Delete(ResponseOutput);

            try
            {
                // The key must be file based because the summary prints the thumbprint of the
                // public key file.
                var kp = RSAKeyPair.Default as RSAKeyPairFile;
                if( kp == null )
                    throw new Exception("Key must be file based!");

                // The summary reads like "Upload data.zip with key mykey [thumbprint] , tenant
                // value...", with each part in its own colour.
                using ( new ColoredConsole( ConsoleColor.DarkGray ) )
                {
                    Console.Write( "Upload " );
                }

                using (new ColoredConsole(ConsoleColor.Cyan))
                {
                    Console.Write(this.FilePath);
                } 
                
                using (new ColoredConsole(ConsoleColor.DarkGray))
                {
                    Console.Write(" with key ");
                }
                
                using (new ColoredConsole(ConsoleColor.White))
                {
                    Console.Write(this.KeyName);
                }

                using (new ColoredConsole(ConsoleColor.DarkGray))
                {
                    Console.Write(" [");
                }
                
                using (new ColoredConsole(ConsoleColor.Yellow))
                {
                    Console.Write(kp.Path.Public.Thumbprint);
                }

                using (new ColoredConsole(ConsoleColor.DarkGray))
                {
                    Console.Write("] ");
                } 
                
                using (new ColoredConsole(ConsoleColor.DarkGray))
                {
                    Console.Write(", tenant ");
                }

                using (new ColoredConsole(ConsoleColor.White))
                {
                    Console.Write(this.TenantOrCity);
                }

                using (new ColoredConsole(ConsoleColor.DarkGray))
                {
                    Console.WriteLine("...");
                }

                // The archive is checked before any uploader is built, so a bad file never reaches
                // the server.
                FileUploader.AssertZipFile( File.FullName );
             
                Uploader uploader;

                // TenantOrCity holds the city here and the "D"-formatted GUID in the other branch,
                // matching the factory that is chosen.
                if( TenantGuid_ == Guid.Empty )
                {
                    uploader = Uploader.CreateByCity( kp, TenantOrCity );
                }
                else
                {
                    uploader = Uploader.CreateByTenant( kp, TenantOrCity );
                }

                var response = uploader.Upload( File, FileType );

                WriteResult( response );

                ToolConsole.DisplaySuccess("Done.");
            }
            catch( System.Runtime.Remoting.ServerException ex)
            {
                // For server failures the inner exception's message serves as the detail, and the
                // stack trace is left out.
                WriteResult( ex.Message, ex.InnerException?.Message ?? "No detail.");
                throw;
            }
            catch( Exception ex )
            {
                // Other failures include the stack trace only when the debug flag is set.
                WriteResult( ex.Message, Debug ? ex.StackTrace : "No detail.");
                throw;
            }
        }

        protected virtual void Validation()
        {
            try
            {
                // Key handling must come first, because it sets RSAKeyPair.Default, which
                // AssertPrivate below reads.
                BaseConfig.Instance.HandleKeyNameValidation( this );
                BaseConfig.Instance.HandleTenantValidation( this );

                File = new FileInfo( FilePath );
                if( !File.Exists )
                    throw new FileNotFoundException( "File does not exist!", File.FullName );

                RSAKeyPair.Default.AssertPrivate();
            }
            catch( Exception ex )
            {
                // A check that fails before Run leaves its error in the result file too.
                WriteResult( ex.Message, Debug ? ex.StackTrace : "No detail." );
                throw;
            }
        }

        private void WriteResult(string message, string messageDetail)
        {
            WriteResult(new ErrorResponse(message, messageDetail));
        }

        /// <summary>
        /// Does nothing when no result path is set. A failed write is shown and sets exit code 2
        /// without throwing, so the original exception is still rethrown by the caller.
        /// </summary>
        private void WriteResult(object response)
        {
            if (!string.IsNullOrWhiteSpace(ResponseOutput))
            {
                try
                {
                    var value = JsonConvert.SerializeObject(response);
                    Log.Debug($"Write to {ResponseOutput}:\n{value}");
                    System.IO.File.WriteAllText(ResponseOutput, value);
                }
                catch (Exception ex)
                {
                    ToolConsole.DisplayException(ex, true);
                    Environment.ExitCode = 2;
                }
            }
        }
    }
}
