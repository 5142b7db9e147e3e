using System;
using System.IO;
using Belmeto.Configuration;
using BrisaLia.Cryptography;
using BrisaLia.Tests;
using BrisaLia.Tools;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrisaLia.Uploader.Tests
{
    /// <summary>
    /// A key made by RSAUtilities in the programs' key store and the upload stand-in, shared by the tests.
    /// </summary>
    public sealed class UploaderFixture : IDisposable
    {
        public UploaderFixture()
        {
            PathHelper.Initialize(new string[0], ConfigFactory.RootDirChilds);
            DirProvider.SetProvider(new ProgramDataDirProvider());
            Key = RSAUtilities.Generate("uploader_" + Guid.NewGuid().ToString("N").Substring(0, 8), false, 2048);
            StandIn = new UploadStandIn(Key.Name);
        }

        public RSAKeyPairFile Key { get; }

        public UploadStandIn StandIn { get; }

        public void Dispose()
        {
            StandIn.Dispose();
            Key.Path.Private.Delete();
            Key.Path.Public.Delete();
        }
    }

    public class UploaderTests : IClassFixture<UploaderFixture>
    {
        readonly UploaderFixture _f;
        readonly string _result;

        public UploaderTests(UploaderFixture fixture)
        {
            _f = fixture;
            _result = Path.Combine(fixture.StandIn.Work, Guid.NewGuid().ToString("N") + ".json");
        }

        JObject Result() => JObject.Parse(File.ReadAllText(_result));

        [Fact]
        public void UploadsTheZipAndWritesTheReply()
        {
            var (exitCode, output) = ProgramRunner.Run("BrisaLia.Uploader.exe", "attachment", _f.StandIn.Zip, "-city", "Pecs", "-result", _result);

            Assert.True(exitCode == 0, output);
            Assert.Contains("Done.", output);
            Assert.True((bool)Result()["Success"]);
            Assert.StartsWith($"{_f.Key.Name}_Pecs_attachment_", (string)Result()["FileName"]);
            Assert.Equal(File.ReadAllBytes(_f.StandIn.Zip), _f.StandIn.Stored((string)Result()["FileName"]));
        }

        [Fact]
        public void BadTenantWritesTheErrorAndExitsOne()
        {
            var (exitCode, output) = ProgramRunner.Run("BrisaLia.Uploader.exe", "attachment", _f.StandIn.Zip, "-tenant", "not-a-guid", "-result", _result);

            Assert.Equal(1, exitCode);
            Assert.Contains("Tenant guid format is invalid!", output);
            Assert.Equal("Tenant guid format is invalid!", (string)Result()["Message"]);
            Assert.StartsWith("BrisaLia.Uploader,", (string)Result()["App"]);
        }
    }
}
