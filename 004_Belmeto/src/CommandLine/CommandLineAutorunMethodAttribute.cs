using System;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Marks the parameterless method that CommandLineAutorun calls to run the command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class CommandLineAutorunMethodAttribute : Attribute
    {
    }
}
