using System;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Marks a class whose properties are command line options; ApplicationName describes the
    /// command in the usage text and the logo.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class CommandLineManagerAttribute : Attribute
    {
        #region Public Properties

        public string ApplicationName { get; set; }

        #endregion
    }
}
