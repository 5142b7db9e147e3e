using System;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Marks the parameterless method that CommandLineAutorun calls after the options are bound and
    /// before the autorun method; an exception from it stops the run.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class CommandLineValidationAttribute : Attribute
    {
    }
}
