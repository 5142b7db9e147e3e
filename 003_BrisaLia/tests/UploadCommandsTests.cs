using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BrisaLia.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrisaLia.Tools.Tests
{
    /// <summary>
    /// A key made by keygen and the upload stand-in, shared by the upload and nettest tests.
    /// </summary>
    public sealed class UploadCommandsFixture : IDisposable
    {
        public UploadCommandsFixture()
        {
            var (exitCode, output) = UploadCommandsTests.Tools("keygen", KeyName);
            Assert.True(exitCode == 0, output);
            StandIn = new UploadStandIn(KeyName);
        }

        public string KeyName { get; } = "upload_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public UploadStandIn StandIn { get; }

        public void Dispose()
        {
            StandIn.Dispose();
            foreach (var pem in Directory.GetFiles(UploadStandIn.KeyStore, KeyName + "-*.pem")) File.Delete(pem);
        }
    }

    public class UploadCommandsTests : IClassFixture<UploadCommandsFixture>
    {
        const string Tenant = "0f8fad5b-d9cb-469f-a165-70867728950e";

        readonly UploadCommandsFixture _f;
        readonly string _result;

        public UploadCommandsTests(UploadCommandsFixture fixture)
        {
            _f = fixture;
            _result = Path.Combine(fixture.StandIn.Work, Guid.NewGuid().ToString("N") + ".json");
        }

        internal static (int ExitCode, string Output) Tools(params string[] args) => ProgramRunner.Run("BrisaLia.Tools.exe", args);

        JObject Result() => JObject.Parse(File.ReadAllText(_result));

        [Fact]
        public void UploadByTenantWithTheConfigKeyWritesTheReply()
        {
            var (exitCode, output) = Tools("upload", "attachment", _f.StandIn.Zip, "-tenant", Tenant, "-result", _result);

            Assert.True(exitCode == 0, output);
            Assert.Contains("Done.", output);
            Assert.True((bool)Result()["Success"]);
            Assert.Equal(File.ReadAllBytes(_f.StandIn.Zip), _f.StandIn.Stored((string)Result()["FileName"]));
            Assert.StartsWith($"{_f.KeyName}_{Tenant}_attachment_", (string)Result()["FileName"]);
        }

        [Fact]
        public void UploadByCityWithoutResult()
        {
            var (exitCode, output) = Tools("upload", "Attachment", _f.StandIn.Zip, "-city", "Szeged", "-key", _f.KeyName);

            Assert.True(exitCode == 0, output);
            Assert.Contains("Done.", output);
            Assert.Equal(File.ReadAllBytes(_f.StandIn.Zip), _f.StandIn.Stored("_Szeged_attachment_"));
        }

        [Fact]
        public void NettestUploadsAZip()
        {
            var (exitCode, output) = Tools("nettest", "-key", _f.KeyName);

            Assert.True(exitCode == 0, output);
            Assert.Contains("Upload test done.", output);
            Assert.Contains("Done.", output);
            using (var zip = new ZipArchive(new MemoryStream(_f.StandIn.Stored("_00000000-0000-0000-0000-000000000000_"))))
                Assert.NotNull(zip.GetEntry("nettest.txt"));
        }

        [Fact]
        public void UploadWithAKeyTheServerDoesNotKnowWritesItsError()
        {
            // keygen writes into the store, which the server knows: the pair is moved out first.
            var name = "unknown_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Tools("keygen", name);
            foreach (var half in new[] { "-private.pem", "-public.pem" })
                File.Move(Path.Combine(UploadStandIn.KeyStore, name + half), Path.Combine(_f.StandIn.Work, name + half));

            var (exitCode, output) = Tools("upload", "attachment", _f.StandIn.Zip, "-city", "Szeged",
                "-keyPath", Path.Combine(_f.StandIn.Work, name + "-private.pem"), "-result", _result);

            Assert.Equal(1, exitCode);
            Assert.Matches("Unknown key [0-9a-f]{12}", output);
            Assert.Matches("^Unknown key [0-9a-f]{12}$", (string)Result()["Message"]);
            Assert.Equal("UnauthorizedAccessException", (string)Result()["MessageDetail"]);
            Assert.StartsWith("BrisaLia.Tools,", (string)Result()["App"]);
        }

        /// <summary>
        /// The checks before the upload: ZIP, TXT and MISSING stand for a zip, a text file and a missing file.
        /// </summary>
        [Theory]
        [InlineData("File does not exist!", "MISSING", "-tenant", Tenant)]
        [InlineData("Not a zip file!!", "TXT", "-tenant", Tenant)]
        [InlineData("Only Tenant OR City is required!", "ZIP", "-tenant", Tenant, "-city", "Szeged")]
        [InlineData("Only Tenant OR City is required!", "ZIP")]
        [InlineData("Tenant guid format is invalid!", "ZIP", "-tenant", "{" + Tenant + "}")]
        public void FailedCheckWritesTheResultFile(string message, string file, params string[] options)
        {
            var text = Path.Combine(_f.StandIn.Work, "upload.txt");
            File.WriteAllText(text, "not a zip");
            var path = file == "ZIP" ? _f.StandIn.Zip : file == "TXT" ? text : Path.Combine(_f.StandIn.Work, "missing.zip");

            var (exitCode, output) = Tools(new[] { "upload", "attachment", path, "-result", _result }.Concat(options).ToArray());

            Assert.Equal(1, exitCode);
            Assert.Contains(message, output);
            Assert.Equal(message, (string)Result()["Message"]);
            Assert.Equal("No detail.", (string)Result()["MessageDetail"]);
        }
    }
}
