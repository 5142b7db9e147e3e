using System;
using System.Collections.Generic;
using System.IO;

namespace Belmeto.Diagnostics.Shell
{
    /// <summary>
    /// A program to run: working folder, file name and unescaped arguments, plus the handler that
    /// escapes the arguments for the command line. After SetReadonly nothing can change.
    /// </summary>
    public class NProcessArgs
    {
        private readonly List<string> _arguments;
        private ArgumentEscapeHandler _escapeHandler;
        private string _fileName;
        private DirectoryInfo _workingDirectory;

        /// <exception cref="ArgumentNullException">fileName</exception>
        public NProcessArgs(DirectoryInfo workingDirectory, string fileName, params string[] arguments)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            _workingDirectory = workingDirectory;
            _fileName = fileName;
            _arguments = new List<string>(arguments ?? new string[0]);
        }

        /// <summary>
        /// The arguments as given, not escaped; a read-only view once SetReadonly was called.
        /// </summary>
        public IList<string> Arguments
        {
            get { return IsReadonly ? (IList<string>) _arguments.AsReadOnly() : _arguments; }
        }

        /// <summary>
        /// Null lets the runner pick its default escaping.
        /// </summary>
        public ArgumentEscapeHandler EscapeHandler
        {
            get { return _escapeHandler; }
            set
            {
                CheckWritable();
                _escapeHandler = value;
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                CheckWritable();
                _fileName = value ?? throw new ArgumentNullException(nameof(value));
            }
        }

        public bool IsReadonly { get; private set; }

        /// <summary>
        /// Null keeps the current folder of the starting process.
        /// </summary>
        public DirectoryInfo WorkingDirectory
        {
            get { return _workingDirectory; }
            set
            {
                CheckWritable();
                _workingDirectory = value;
            }
        }

        public void SetReadonly()
        {
            IsReadonly = true;
        }

        private void CheckWritable()
        {
            if (IsReadonly)
            {
                throw new InvalidOperationException($"{nameof(NProcessArgs)} is read-only!");
            }
        }
    }
}
