using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace BrisaLia.Tests
{
    /// <summary>
    /// The upload server stand-in started in this process on a free 127.0.0.1 port; it knows the keys of the
    /// programs' key store and keeps what it receives in a temporary store. An overlay config file in the key
    /// store points the programs at it and names their key; a temporary folder holds a zip to upload.
    /// Dispose stops the server and deletes the overlay and both temporary folders.
    /// </summary>
    public sealed class UploadStandIn : IDisposable
    {
        public static readonly string KeyStore = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CyveDex", "CSV");

        readonly UploadServer.Server _server;
        readonly string _overlay = Path.Combine(KeyStore, $".config.user-{Environment.UserName}.json");

        public UploadStandIn(string keyName)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Store = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "upload-store-" + Guid.NewGuid().ToString("N")));
            Work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "upload-work-" + Guid.NewGuid().ToString("N"))).FullName;
            _server = new UploadServer.Server(port, Directory.CreateDirectory(KeyStore), Store);
            _server.Start();
            new Thread(_server.Serve) { IsBackground = true }.Start();
            File.WriteAllText(_overlay, $"{{ \"server\": \"http://127.0.0.1:{port}\", \"key\": \"{keyName}\" }}");

            // A zip of more than one 1 MB upload chunk.
            Zip = Path.Combine(Work, "upload.zip");
            var content = new byte[1500000];
            new Random().NextBytes(content);
            using (var zip = new ZipArchive(File.Create(Zip), ZipArchiveMode.Create))
            using (var entry = zip.CreateEntry("data.bin", CompressionLevel.NoCompression).Open())
                entry.Write(content, 0, content.Length);
        }

        public DirectoryInfo Store { get; }

        public string Work { get; }

        public string Zip { get; }

        /// <summary>
        /// The bytes of the one stored file whose name holds the given part.
        /// </summary>
        public byte[] Stored(string namePart) => File.ReadAllBytes(Assert.Single(Store.GetFiles($"*{namePart}*")).FullName);

        public void Dispose()
        {
            _server.Stop();
            File.Delete(_overlay);
            Store.Delete(true);
            Directory.Delete(Work, true);
        }
    }
}
