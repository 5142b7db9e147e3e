using BrisaLia.Tests;
using Xunit;

namespace BrisaLia.Tools.Tests
{
    public class StartTests
    {
        [Fact]
        public void KeylistRunsTheCommand()
        {
            var (exitCode, output) = ProgramRunner.Run("BrisaLia.Tools.exe", "keylist");
            Assert.Equal(0, exitCode);
            Assert.Matches(@"\d+ keys found\.", output);
        }

        [Theory]
        [InlineData()]
        [InlineData("nosuchverb")]
        public void BadCommandLinePrintsUsage(params string[] args)
        {
            var (exitCode, output) = ProgramRunner.Run("BrisaLia.Tools.exe", args);
            Assert.Equal(1, exitCode);
            Assert.Contains("Usage: BrisaLia.Tools.exe keygen", output);
            Assert.Contains("Command line error!", output);
        }
    }
}
