using System;
using System.IO;

namespace Belmeto
{
    /// <summary>
    /// A new empty file in the temp folder, deleted on Dispose:
    /// using (var tf = new TempFile()) File.WriteAllText(tf.FileName, "...");
    /// </summary>
    public class TempFile : IDisposable
    {
        #region Constructors

        public TempFile()
        {
            FileName = Path.GetTempFileName();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Full path of the file.
        /// </summary>
        public string FileName { get; private set; }

        #endregion

        #region Methods

        public void Dispose()
        {
            // File.Delete does nothing when the file is already gone.
            File.Delete(FileName);
        }

        #endregion
    }
}
