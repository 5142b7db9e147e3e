using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using BrisaLia.Tests;
using Xunit;

namespace BrisaLia.Tools.Tests
{
    /// <summary>
    /// A key made by `keygen` under a unique name in the program's own key store; removed after
    /// the tests.
    /// </summary>
    public class GeneratedKeyFixture : IDisposable
    {
        public static readonly string StorePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CyveDex", "CSV");

        public readonly string Name = NewName();

        public GeneratedKeyFixture() { Assert.Equal(0, ProgramRunner.Run("BrisaLia.Tools.exe", "keygen", Name).ExitCode); }

        public static string NewName() => "t" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public static string FilePath(string name, string type) => Path.Combine(StorePath, $"{name}-{type}.pem");

        public static void Delete(string name)
        {
            File.Delete(FilePath(name, "private"));
            File.Delete(FilePath(name, "public"));
        }

        public void Dispose() => Delete(Name);
    }

    public class KeyCommandsTests : IClassFixture<GeneratedKeyFixture>
    {
        readonly GeneratedKeyFixture key;

        public KeyCommandsTests(GeneratedKeyFixture key) { this.key = key; }

        static (int ExitCode, string Output) Tools(params string[] args) => ProgramRunner.Run("BrisaLia.Tools.exe", args);

        [Fact]
        public void KeygenRefusesAnExistingKeyUnlessForced()
        {
            var name = GeneratedKeyFixture.NewName();
            try
            {
                var first = Tools("keygen", name);
                Assert.Equal(0, first.ExitCode);
                Assert.Contains($"Private key: {GeneratedKeyFixture.FilePath(name, "private")} [", first.Output);
                // Without -keysize the key has 2048 bits, whose public PEM is 451 bytes.
                Assert.Contains($"Public key: {GeneratedKeyFixture.FilePath(name, "public")} [451]", first.Output);
                Assert.EndsWith("Done.", first.Output.TrimEnd());

                var again = Tools("keygen", name);
                Assert.Equal(1, again.ExitCode);
                Assert.Contains($"Private Key for {name} is already exist!", again.Output);

                var forced = Tools("keygen", name, "-keysize", "512", "-f", "-v");
                Assert.Equal(0, forced.ExitCode);
                Assert.Contains("-----BEGIN PUBLIC KEY-----", forced.Output);
                Assert.Contains($"{GeneratedKeyFixture.FilePath(name, "public")} [182]", forced.Output);
            }
            finally
            {
                GeneratedKeyFixture.Delete(name);
            }
        }

        [Fact]
        public void KeylistShowsTheKeyFilesWithTheirThumbprints()
        {
            var (exitCode, output) = Tools("keylist");
            Assert.Equal(0, exitCode);
            foreach (var type in new[] { "private", "public" })
            {
                var file = GeneratedKeyFixture.FilePath(key.Name, type);
                var body = Convert.FromBase64String(string.Concat(File.ReadAllLines(file).Where(l => !l.StartsWith("-----"))));
                var thumbprint = string.Concat(SHA256.Create().ComputeHash(body).Take(6).Select(b => b.ToString("x2")));
                Assert.Matches(Regex.Escape(file) + @"\s+" + thumbprint + "\n", output);
            }
            Assert.Matches(@"\n\d+ keys found\.", output);
        }

        [Fact]
        public void KeytestByNamePassesAndDebugWritesTheLog()
        {
            var (exitCode, output) = Tools("keytest", "-key", key.Name, "-d");
            Assert.Equal(0, exitCode);
            foreach (var test in new[] { "Encrypt/Decrypt test", "Application Key Sign Test", "User Key Sign Test", "FileSigner Test" })
                Assert.Contains($"{test} done.", output);
            Assert.EndsWith("Done.", output.TrimEnd());
            Assert.Contains($"Autoload key with name: {key.Name}", output);
            Assert.Contains($"keytest -key {key.Name} -d", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "debug.log")));
        }

        [Fact]
        public void KeytestByPathFailsForAPublicKeyAlone()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), GeneratedKeyFixture.NewName()));
            try
            {
                var publicFile = Path.Combine(folder.FullName, "half-public.pem");
                File.Copy(GeneratedKeyFixture.FilePath(key.Name, "public"), publicFile);
                var (exitCode, output) = Tools("keytest", "-keyPath", publicFile);
                Assert.Equal(1, exitCode);
                Assert.Contains("Cryptographic tests for half", output);
                Assert.Contains("Encrypt/Decrypt test failed!", output);
                Assert.Contains("Application Key Sign Test done.", output);
                Assert.Contains("Tests failed!", output);
            }
            finally
            {
                folder.Delete(true);
            }
        }
    }
}
