using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Belmeto.Diagnostics;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Picks a command from the command line, binds its options, then calls its [CommandLineValidation]
    /// and [CommandLineAutorunMethod] methods. The first word after the program that is no option
    /// (flags like -v may precede it) is the verb when it names a command's [CommandLineVerb];
    /// otherwise the one command without a verb takes all the words. A command line that fits no
    /// command prints the usage and leaves Success false without running anything; exceptions from
    /// the command's own methods reach the caller.
    /// </summary>
    public class CommandLineAutorun
    {
        #region Constructors

        /// <param name="commandLine">The whole command line; its first word is the program path.</param>
        /// <param name="writeLogo">Start the output with the program name, version and the command's ApplicationName.</param>
        /// <param name="availableCommands">Command types, each with a parameterless constructor.</param>
        public CommandLineAutorun(string commandLine, bool writeLogo, params Type[] availableCommands)
        {
            if (commandLine == null) throw new ArgumentNullException(nameof(commandLine));
            if (availableCommands == null || availableCommands.Length == 0) throw new ArgumentException("No command given.", nameof(availableCommands));

            // Mono builds Environment.CommandLine by joining the words without escaping, so the
            // process's own words are taken as they are when that is the line given.
            List<string> words = commandLine == Environment.CommandLine
                ? Environment.GetCommandLineArgs().ToList()
                : CommandLineSplitter.Split(commandLine);
            var program = words.Count > 0 ? Path.GetFileName(words[0]) : "";
            var args = words.Skip(1).ToList();

            // Flags such as -v or -d may come before the verb: it is the first word that is no option.
            int verbAt = args.FindIndex(a => a.Length < 2 || a[0] != '-');
            var first = verbAt < 0 ? null : args[verbAt];
            var command = first == null ? null : availableCommands.FirstOrDefault(t =>
                string.Equals(CommandLineUsage.GetVerb(t), first, StringComparison.OrdinalIgnoreCase));
            if (command != null)
            {
                args.RemoveAt(verbAt);
            }
            else
            {
                var defaults = availableCommands.Where(t => CommandLineUsage.GetVerb(t) == null).ToList();
                command = defaults.Count == 1 ? defaults[0] : null;
            }

            if (writeLogo)
            {
                CommandLineUsage.WriteLogo(Console.Out, command == null ? null : CommandLineUsage.GetApplicationName(command), availableCommands[0].Assembly);
            }
            if (command == null)
            {
                WriteError(first == null ? "No command given." : $"Unknown command '{first}'.");
                WriteUsage(program, availableCommands);
                return;
            }

            var instance = Activator.CreateInstance(command, true);
            try
            {
                new CommandLineParser(instance).Parse(args.ToArray(), true);
            }
            catch (CommandLineException ex)
            {
                WriteError(ex.Message);
                WriteUsage(program, command);
                return;
            }

            Invoke<CommandLineValidationAttribute>(instance);
            Invoke<CommandLineAutorunMethodAttribute>(instance);
            Success = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// True when a command was picked, bound, validated and run.
        /// </summary>
        public bool Success { get; private set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Calls the most derived parameterless method carrying the attribute, public or not, rethrowing
        /// its own exception rather than the reflection wrapper.
        /// </summary>
        private static void Invoke<TAttribute>(object instance) where TAttribute : Attribute
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = instance.GetType(); t != null; t = t.BaseType)
            {
                var method = t.GetMethods(flags).FirstOrDefault(m =>
                    m.GetParameters().Length == 0 && m.IsDefined(typeof(TAttribute), false));
                if (method == null) continue;
                try
                {
                    method.Invoke(instance, null);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
                return;
            }
        }

        private static void WriteError(string message)
        {
            using (new ColoredConsole(ConsoleColor.Red))
            {
                Console.Error.WriteLine(message);
            }
        }

        private static void WriteUsage(string program, params Type[] commands)
        {
            if (commands.Length > 1)
            {
                Console.WriteLine($"Usage: {program} <command> [options]");
                Console.WriteLine();
            }
            foreach (var command in commands)
            {
                CommandLineUsage.WriteCommand(Console.Out, program, command);
            }
        }

        #endregion
    }
}
