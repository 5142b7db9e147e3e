/*
 * Checks how arguments are escaped for cmd.exe and for Git's bash. The bash test runs printf for
 * real through NCommandLineProcessRunner, collecting output with OutputLines, and expects every
 * awkward argument back unchanged, one bracketed line each. The theory pins both escapers on
 * single arguments, and the cmd test checks the frozen args object and the factory list.
 */
using System;
using System.IO;
using System.Linq;
using Belmeto.Diagnostics.Shell;
using Belmeto.Diagnostics.Shell.Drivers;
using Xunit;

namespace Belmeto.Tests
{
    public class ShellArgsTests
    {
        private class OutputLines : ICommandResultParser
        {
            public string[] Lines;

            public bool IsParsed => Lines != null;

            public void Parse(NCommandLineProcessRunner runner) => Lines = runner.Output.ToArray();
        }

        /// <summary>
        /// Spaces, double and single quotes, a trailing backslash and an empty string.
        /// </summary>
        private static readonly string[] Awkward = { "with space", "say \"hi\"", "dir with space\\", "it's", "" };

        [Fact]
        public void GitBashRunsTheScriptWithEveryArgumentIntact()
        {
            var folder = new DirectoryInfo(Path.GetTempPath());
            var args = GitBashProcessArgs.Create(folder, "printf", new[] { "[%s]\\n" }.Concat(Awkward).ToArray());
            var runner = new NCommandLineProcessRunner(args);

            Assert.Equal(Global.Options.Git.Shell.FullName, runner.StartInfo.StartInfo.FileName);
            Assert.Equal(folder.FullName, runner.StartInfo.StartInfo.WorkingDirectory);
            // Each argument is single-quoted, a single quote becomes '\'' and inner double quotes
            // get a backslash, because the whole script sits in one double-quoted -c argument.
            Assert.Equal(@"-c ""printf '[%s]\n' 'with space' 'say \""hi\""' 'dir with space\' 'it'\''s' ''""", runner.StartInfo.StartInfo.Arguments);
            var output = new OutputLines();
            Assert.Equal(0, runner.Run(output));
            Assert.Equal(Awkward.Select(a => $"[{a}]"), output.Lines);
        }

        [Theory]
        [InlineData("plain", "plain", "plain")]
        [InlineData("with space", "\"with space\"", "'with space'")]
        [InlineData("say \"hi\"", "\"say \\\"hi\\\"\"", "'say \"hi\"'")]
        [InlineData("dir\\", "dir\\", "'dir\\'")]
        [InlineData("dir with space\\", "\"dir with space\\\\\"", "'dir with space\\'")]
        [InlineData("a\\\"b", "a\\\\\\\"b", "'a\\\"b'")]
        [InlineData("", "\"\"", "''")]
        [InlineData("it's", "it's", "'it'\\''s'")]
        [InlineData("$HOME", "$HOME", "'$HOME'")]
        public void EachAwkwardArgumentIsEscaped(string argument, string forBatch, string forGit)
        {
            // For batch, quotes are added only for spaces or an empty value, and backslashes are
            // doubled only before a quote, including the closing one, so a bare dir\ stays as it
            // is.
            Assert.Equal(forBatch, ArgumentEscaping.EscapeForBatch(argument));
            // For Git, anything but a plain word is single-quoted, so $HOME is not expanded.
            Assert.Equal(forGit, ArgumentEscaping.EscapeForGit(argument));
        }

        [Fact]
        public void CmdExeLineIsBatchEscapedAndFrozen()
        {
            var args = new CmdExeProcessArgs(null, "echo", "a b", "x\"y");
            var startInfo = new NProcessStartInfo(args).StartInfo;

            Assert.Equal(Environment.ExpandEnvironmentVariables("%COMSPEC%"), startInfo.FileName);
            Assert.Equal(@"/c echo ""a b"" x\""y", startInfo.Arguments);
            // The args object now refuses changes to its file name and to its argument list.
            Assert.Throws<InvalidOperationException>(() => args.FileName = "other");
            Assert.Throws<NotSupportedException>(() => args.Arguments.Add("more"));
            Assert.Equal(new[] { "CmdExeProcessArgs.Create", "GitBashProcessArgs.Create" },
                ArgsFactoryAttribute.Methods.Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n));
        }
    }
}
