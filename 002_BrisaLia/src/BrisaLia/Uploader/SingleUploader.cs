/*
 * The concrete upload command that UploaderApp hands to CommandLineAutorun. Its attributes mark
 * Run as the autorun method and Validation as the validation step, and both simply delegate to
 * UploadBaseCommand.
 */
using BrisaLia.Tools.Commands;
using log4net;
using Belmeto.CommandLine;

namespace BrisaLia.Uploader
{
    [CommandLineManager( ApplicationName = "DMS One Ultimate CSV Data Uploader" )]
    public class SingleUploader : UploadBaseCommand
    {
        public SingleUploader()
        {
            Log = LogManager.GetLogger( "SingleUploader" );
        }

        /// <summary>
        ///     Default Program Logic
        /// </summary>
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
