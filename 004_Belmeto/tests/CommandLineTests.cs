/*
 * Drives the command-line parser and autorun end to end against a small set of nested command
 * classes. Global flags live in Globals, Command adds an autorun method that records "run" and
 * itself in static fields, and each verb class or the verbless Upload adds its own options.
 * Autorun captures console output and error so a test can check both the usage text and the error
 * message, while the parser-only tests bind a single instance directly. Because Calls and Last are
 * static, the constructor clears them before every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Belmeto.CommandLine;
using Xunit;

namespace Belmeto.Tests
{
    /// <summary>
    /// The tests swap Console.Out/Error, so they never run beside the other test classes.
    /// </summary>
    [CollectionDefinition(nameof(CommandLineTests), DisableParallelization = true)]
    public class CommandLineConsoleCollection
    {
    }

    [Collection(nameof(CommandLineTests))]
    public class CommandLineTests
    {
        /// <summary>
        /// Enum option values match by name in any case, so "beta" and "/kind:beta" both give Beta.
        /// </summary>
        public enum Kind { Alpha, Beta }

        public class Globals
        {
            [CommandLineOption(Name = "v", Aliases = "verbose")]
            public bool Verbose { get; set; }

            /// <summary>
            /// Protected options bind too: "--DEBUG" sets this, and the test reads it back through
            /// Debug.
            /// </summary>
            [CommandLineOption(Name = "d", Aliases = "debug")]
            protected bool TmpDebug { get; set; }

            public bool Debug => TmpDebug;
        }

        public abstract class Command : Globals
        {
            /// <summary>
            /// Shared by every command instance, it records "validation" and "run" in call order so
            /// tests can check what ran and in which order.
            /// </summary>
            public static readonly List<string> Calls = new List<string>();
            public static Command Last;

            /// <summary>
            /// Marks the method autorun calls once parsing succeeded; none of the failing command
            /// lines below reach it.
            /// </summary>
            [CommandLineAutorunMethod]
            protected virtual void Run()
            {
                Calls.Add("run");
                Last = this;
            }
        }

        /// <summary>
        /// ApplicationName is the text shown beside the verb in usage, as in "keygen: Generate
        /// keys".
        /// </summary>
        [CommandLineVerb("keygen"), CommandLineManager(ApplicationName = "Generate keys")]
        public class Keygen : Command
        {
            [CommandLineOption(Name = "f", Aliases = "force")]
            public bool Force { get; set; }

            [CommandLineOption(Name = "size", Aliases = "keysize")]
            public int Size { get; set; }

            [CommandLineOption(Name = "kind")]
            public Kind Kind { get; set; }

            /// <summary>
            /// Required and filled by a bare word, so "keygen" alone fails with a missing-option
            /// error, and usage shows it as &lt;key&gt;.
            /// </summary>
            [CommandLineOption(Name = "key", MinOccurs = 1, IsRemainOption = true)]
            public string Key { get; set; }
        }

        [CommandLineVerb("keylist")]
        public class Keylist : Command
        {
        }

        /// <summary>
        /// No verb: the one command of a program takes all the words, like the uploader's.
        /// </summary>
        public class Upload : Command
        {
            /// <summary>
            /// Bare words fill the remain options not given by name, lowest RemainIndex first: in
            /// "beta /tmp/a.zip" Type takes beta and Input the path, while with "-TYPE beta" the
            /// only bare word goes to Input.
            /// </summary>
            [CommandLineOption(Name = "i", Aliases = "input", MinOccurs = 1, IsRemainOption = true, RemainIndex = 2)]
            public string Input { get; set; }

            [CommandLineOption(Name = "t", Aliases = "type", MinOccurs = 1, IsRemainOption = true, RemainIndex = 1)]
            public Kind Type { get; set; }

            [CommandLineOption(Name = "fail")]
            public bool Fail { get; set; }

            /// <summary>
            /// Runs before the autorun method; an exception here is not caught by autorun, so it
            /// reaches the caller and "run" is never recorded.
            /// </summary>
            [CommandLineValidation]
            private void Validation()
            {
                Calls.Add("validation");
                if (Fail) throw new InvalidOperationException("invalid");
            }
        }

        public CommandLineTests()
        {
            Command.Calls.Clear();
            Command.Last = null;
        }

        /// <summary>
        /// Console is process-wide, so the previous writers are put back in finally even when
        /// autorun throws, as in the validation test.
        /// </summary>
        private static (bool Success, string Out, string Error) Autorun(string commandLine, params Type[] commands)
        {
            TextWriter stdout = Console.Out, stderr = Console.Error;
            StringWriter output = new StringWriter(), error = new StringWriter();
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                var success = new CommandLineAutorun(commandLine, false, commands).Success;
                return (success, output.ToString(), error.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }
        }

        [Fact]
        public void VerbPicksItsCommandAfterLeadingFlags()
        {
            // The verb matches in any case and may follow global flags; -v still lands on the
            // chosen command.
            var result = Autorun("prog.exe -v KEYLIST", typeof(Keygen), typeof(Keylist));

            Assert.True(result.Success);
            var command = Assert.IsType<Keylist>(Command.Last);
            Assert.True(command.Verbose);
            Assert.Equal(new[] { "run" }, Command.Calls);
        }

        [Theory]
        [InlineData("prog.exe", "No command given.")]
        [InlineData("prog.exe -v nosuch", "Unknown command 'nosuch'.")]
        public void MissingOrUnknownVerbPrintsUsageAndRunsNothing(string commandLine, string error)
        {
            var result = Autorun(commandLine, typeof(Keygen), typeof(Keylist));

            Assert.False(result.Success);
            Assert.Empty(Command.Calls);
            Assert.Contains(error, result.Error);
            Assert.Contains("Usage: prog.exe <command> [options]", result.Out);
            Assert.Contains("Usage: prog.exe keylist [options]", result.Out);
        }

        [Fact]
        public void OptionsBindByNameOrAliasIgnoringCase()
        {
            var keygen = new Keygen();
            // Options accept -, -- and / prefixes, a separate or colon-joined value, and names or
            // aliases in any case; the last bare word fills the remain option Key.
            new CommandLineParser(keygen).Parse(new[] { "-FORCE", "-KeySize", "2048", "/kind:beta", "--DEBUG", "k1" }, true);

            Assert.True(keygen.Force);
            Assert.Equal(2048, keygen.Size);
            Assert.Equal(Kind.Beta, keygen.Kind);
            Assert.True(keygen.Debug);
            Assert.Equal("k1", keygen.Key);
        }

        [Theory]
        [InlineData("prog.exe beta /tmp/a.zip")]
        [InlineData("prog.exe \"/tmp/a.zip\" -TYPE beta")]
        public void RemainWordsFillTheRemainOptionsNotGivenInRemainIndexOrder(string commandLine)
        {
            Assert.True(Autorun(commandLine, typeof(Upload)).Success);

            var upload = Assert.IsType<Upload>(Command.Last);
            Assert.Equal(Kind.Beta, upload.Type);
            Assert.Equal("/tmp/a.zip", upload.Input);
        }

        /// <summary>
        /// Each bad line fails before anything runs and prints the verb's own usage, not the list
        /// of all commands.
        /// </summary>
        [Theory]
        [InlineData("keygen", "Missing required option '-key'.")]
        [InlineData("keygen k -nosuch", "Unknown option '-nosuch'.")]
        [InlineData("keygen k extra", "Unexpected argument 'extra'.")]
        [InlineData("keygen k -size", "Missing value for option '-size'.")]
        [InlineData("keygen k -size big", "Invalid value 'big' for option '-size'")]
        public void BadCommandLinePrintsUsageAndRunsNothing(string args, string error)
        {
            var result = Autorun("prog.exe " + args, typeof(Keygen), typeof(Keylist));

            Assert.False(result.Success);
            Assert.Empty(Command.Calls);
            Assert.Contains(error, result.Error);
            Assert.Contains("keygen: Generate keys", result.Out);
            Assert.Contains("Usage: prog.exe keygen [options] <key>", result.Out);
        }

        [Fact]
        public void ValidationRunsFirstAndItsExceptionStopsTheRun()
        {
            Assert.True(Autorun("prog.exe beta a.zip", typeof(Upload)).Success);
            Assert.Equal(new[] { "validation", "run" }, Command.Calls);

            Command.Calls.Clear();
            // The validation exception propagates out of Autorun instead of becoming a false
            // Success.
            Assert.Throws<InvalidOperationException>(() => Autorun("prog.exe beta a.zip -fail", typeof(Upload)));
            Assert.Equal(new[] { "validation" }, Command.Calls);
        }

        [Fact]
        public void NonStrictParsePicksKnownOptionsAndSkipsTheRest()
        {
            var globals = new Globals();
            // With false as the second argument, words that Globals cannot bind, such as "upload",
            // "-t" and the remain words, are skipped, and a later known flag like -d still binds.
            new CommandLineParser(globals).Parse(new[] { "-v", "upload", "-t", "beta", "/tmp/a.zip", "-d" }, false);

            Assert.True(globals.Verbose);
            Assert.True(globals.Debug);
        }
    }
}
