/*
 * Builds usage text for command types from their attributes alone, without creating an instance.
 * The verb and ApplicationName head each block, remain options follow [options] as placeholders,
 * and the option lines line up their descriptions in one column. CommandLineAutorun calls GetVerb
 * to match the verb word, and calls WriteLogo and WriteCommand for its output.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Writes the usage of commands from their attributes: verb, ApplicationName, the remain words and
    /// every option with its aliases, description and required mark.
    /// </summary>
    internal static class CommandLineUsage
    {
        /// <summary>
        /// Entry assembly name and version, with the ApplicationName when given.
        /// </summary>
        public static void WriteLogo(TextWriter writer, string applicationName, Assembly fallback)
        {
            // GetEntryAssembly returns null when the process was started from unmanaged code, so
            // the assembly passed in supplies the name and version instead.
            var name = (Assembly.GetEntryAssembly() ?? fallback).GetName();
            writer.WriteLine(string.IsNullOrEmpty(applicationName)
                ? $"{name.Name} {name.Version}"
                : $"{name.Name} {name.Version} - {applicationName}");
            writer.WriteLine();
        }

        public static void WriteCommand(TextWriter writer, string program, Type command)
        {
            var verb = GetVerb(command);
            var applicationName = GetApplicationName(command);
            var options = CommandLineOptionBinding.Find(command);
            var remain = options
                .Where(b => b.Attribute.IsRemainOption)
                .OrderBy(b => b.Attribute.RemainIndex)
                .Select(b => b.IsRequired ? $" <{b.LongName}>" : $" [<{b.LongName}>]");

            if (verb != null && !string.IsNullOrEmpty(applicationName)) writer.WriteLine($"{verb}: {applicationName}");
            writer.WriteLine($"Usage: {program}{(verb == null ? "" : " " + verb)} [options]{string.Concat(remain)}");

            // Each option line is padded to the widest name list plus 4 spaces, so "-out, -o" (8
            // characters) gives a width of 12. DefaultIfEmpty keeps Max from throwing when a
            // command has no options.
            int width = options.Select(b => b.ToString().Length).DefaultIfEmpty(0).Max() + 4;
            foreach (var option in options)
            {
                var text = "  " + option.ToString().PadRight(width) + option.Attribute.Description;
                if (option.ValueType.IsEnum) text += $" ({string.Join("|", Enum.GetNames(option.ValueType))})";
                if (option.IsRequired) text += " [required]";
                writer.WriteLine(text);
            }
            writer.WriteLine();
        }

        public static string GetApplicationName(Type command)
        {
            return command.GetCustomAttribute<CommandLineManagerAttribute>(true)?.ApplicationName;
        }

        public static string GetVerb(Type command)
        {
            // Unlike ApplicationName, the verb is not inherited, so a derived command class does
            // not take its base class's verb.
            return command.GetCustomAttribute<CommandLineVerbAttribute>(false)?.Name;
        }
    }
}
