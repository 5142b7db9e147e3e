using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using System.Threading;
using BrisaLia.Cryptography;
using BrisaLia.Tools;
using Org.BouncyCastle.Security;
using Xunit;

namespace BrisaLia.Tests
{
    /// <summary>
    /// The upload stand-in on a free 127.0.0.1 port with keys and store in a temporary folder; Client is pointed
    /// at it. Key is known to the server, UnknownKey lies in another folder.
    /// </summary>
    public sealed class UploadFixture : IDisposable
    {
        readonly UploadServer.Server _server;

        public UploadFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "upload-tests-" + Guid.NewGuid().ToString("N"))).FullName;
            Key = MakeKey(Directory.CreateDirectory(Path.Combine(Folder, "keys")), "known");
            UnknownKey = MakeKey(Directory.CreateDirectory(Path.Combine(Folder, "other")), "unknown");
            Store = Directory.CreateDirectory(Path.Combine(Folder, "store"));
            _server = new UploadServer.Server(port, new DirectoryInfo(Path.Combine(Folder, "keys")), Store);
            _server.Start();
            new Thread(_server.Serve) { IsBackground = true }.Start();

            // Client reads Config.Default once; whoever sets it first, Client then calls this server.
            try { Config.SetDefault(new Config()); } catch (Exception) { }
            PointClientAt($"http://127.0.0.1:{port}/api");

            Zip = Path.Combine(Folder, "upload.zip");
            using (var zip = new ZipArchive(File.Create(Zip), ZipArchiveMode.Create))
            using (var entry = new StreamWriter(zip.CreateEntry("upload.txt").Open())) entry.Write("upload");
        }

        public string Folder { get; }

        public RSAKeyPairFile Key { get; }

        public DirectoryInfo Store { get; }

        public RSAKeyPairFile UnknownKey { get; }

        public string Zip { get; }

        /// <summary>
        /// A method of its own: Mono runs Client's static initializer, which reads Config.Default, as soon as
        /// it compiles a method that uses Client.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void PointClientAt(string apiUrl) => Client.ApiUrl = apiUrl;

        static RSAKeyPairFile MakeKey(DirectoryInfo folder, string name)
        {
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                var pair = DotNetUtilities.GetRsaKeyPair(rsa);
                File.WriteAllText(Path.Combine(folder.FullName, name + "-private.pem"), RSAFactory.ToPEM(pair.Private));
                File.WriteAllText(Path.Combine(folder.FullName, name + "-public.pem"), RSAFactory.ToPEM(pair.Public));
            }
            return RSAKeyPairFile.Load(new FileInfo(Path.Combine(folder.FullName, name + "-private.pem")));
        }

        public void Dispose()
        {
            _server.Stop();
            Key.Dispose();
            UnknownKey.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    public class UploadTests : IClassFixture<UploadFixture>
    {
        readonly UploadFixture _f;

        public UploadTests(UploadFixture fixture) => _f = fixture;

        [Fact]
        public void ServerTakesTheSignatureOverTheGuidBytesNotTheTextOrder()
        {
            var uploader = Uploader.CreateByTenant(_f.Key, "0f8fad5b-d9cb-469f-a165-70867728950e");
            var token = uploader.ServerToken;
            var textOrder = _f.Key.Sign(token.Value.ToString("N").FromHexString());

            var refused = Assert.Throws<ServerException>(() => FileUploader.SendFile(_f.Zip,
                $"{Client.ApiUrl}/upload/attachment/{token.ToString("G")}?signature={textOrder.ToHexString()}"));
            Assert.Equal("Bad signature", refused.Message);

            var reply = uploader.Upload(new FileInfo(_f.Zip), FileType.Attachment);
            Assert.True(reply.Success);
            Assert.Equal(File.ReadAllBytes(_f.Zip), File.ReadAllBytes(Path.Combine(_f.Store.FullName, reply.FileName)));
        }

        [Fact]
        public void ErrorResponseReplyThrowsServerExceptionWithItsDetail()
        {
            var ex = Assert.Throws<ServerException>(() => Uploader.CreateByCity(_f.UnknownKey, "Szeged"));

            Assert.Equal($"Unknown key {_f.UnknownKey.Path.Public.Thumbprint}", ex.Message);
            Assert.Equal("UnauthorizedAccessException", ex.InnerException.Message);
        }

        [Fact]
        public void SendFileRefusesANonZipBeforeSending()
        {
            var text = Path.Combine(_f.Folder, "upload.txt");
            File.WriteAllText(text, "not a zip");

            // Any request would reach the server and come back refused as a ServerException.
            var ex = Assert.Throws<Exception>(() => FileUploader.SendFile(text, $"{Client.ApiUrl}/upload/attachment/none?signature=00"));
            Assert.Equal("Not a zip file!!", ex.Message);
        }
    }
}
