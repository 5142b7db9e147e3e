using System;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Binds a property (public or not) to the option -Name or any of the Aliases (separated by
    /// ',', ';', '|' or spaces); names are matched ignoring case. MinOccurs = 1 makes the option
    /// required. An IsRemainOption option may also be given as a plain word: the words fill the
    /// remain options not given by name, in RemainIndex order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class CommandLineOptionAttribute : Attribute
    {
        #region Public Properties

        public string Name { get; set; }

        public string Aliases { get; set; }

        public string Description { get; set; }

        public int MinOccurs { get; set; }

        public bool IsRemainOption { get; set; }

        public int RemainIndex { get; set; }

        #endregion
    }
}
