using BrisaLia.Tests;
using Xunit;

namespace BrisaLia.Uploader.Tests
{
    public class StartTests
    {
        [Fact]
        public void NoFilePrintsUsage()
        {
            var (exitCode, output) = ProgramRunner.Run("BrisaLia.Uploader.exe");
            Assert.Equal(1, exitCode);
            Assert.Contains("Missing required option", output);
            Assert.Contains("<type> <input>", output);
        }
    }
}
