using System;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// The first word after the program that picks this command. Not inherited, so a derived
    /// command never answers to the verb of its base.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class CommandLineVerbAttribute : Attribute
    {
        #region Constructors

        public CommandLineVerbAttribute(string name)
        {
            Name = name;
        }

        #endregion

        #region Public Properties

        public string Name { get; private set; }

        #endregion
    }
}
