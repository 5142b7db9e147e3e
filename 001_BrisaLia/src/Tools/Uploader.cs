/*
 * Uploads files to the server API on behalf of one RSA key pair. The factory methods use a Client
 * built from the key pair to get a ServerToken for a city or a tenant. Upload then sends a file to
 * a URL carrying the file type, that token and a signature made from the token with the key pair.
 * The nested Cmd class captures a file's name, size, modification time and SHA-256 hash as a JSON
 * command.
 */
using System;
using System.IO;
using System.Text;
using BrisaLia.Cryptography;
using BrisaLia.Models;
using log4net;
using Newtonsoft.Json;
using Belmeto.Sys;

namespace BrisaLia.Tools
{
    public class Uploader
    {
        public RSAKeyPair    KeyPair     { get; }
        public ServerToken   ServerToken { get; }
        private static readonly ILog Log  = LogManager.GetLogger( "Uploader" );

        /// <summary>
        /// Private, so instances come only from the factory methods, which supply a token acquired
        /// for this key pair.
        /// </summary>
        private Uploader( ServerToken serverToken, RSAKeyPair keyPair )
        {
            if( serverToken == null ) throw new ArgumentNullException( nameof( serverToken ) );

            if( keyPair == null ) throw new ArgumentNullException( nameof( keyPair ) );

            ServerToken = serverToken;
            KeyPair     = keyPair;

            Log.Debug( $"Uploader ({ServerToken}, {keyPair.Name})" );
        }


        public static Uploader CreateByCity( RSAKeyPairFile keyPair, string city )
        {
            Log.Debug( "Create uploader" );

            if( keyPair == null ) throw new ArgumentNullException( nameof( keyPair ) );

            if( string.IsNullOrWhiteSpace( city ) ) throw new ArgumentException( "Value cannot be null or whitespace.", nameof( city ) );

            var client      = new Client( keyPair );
            // The token is acquired here at creation, so any failure of that call propagates from
            // the factory.
            var serverToken = client.AcquireServerTokenByCity( city );

            return new Uploader( serverToken, keyPair );
        }


        public static Uploader CreateByTenant( RSAKeyPairFile keyPair, string tenantId )
        {
            Log.Debug( "Create uploader" );

            if( keyPair == null ) throw new ArgumentNullException( nameof( keyPair ) );

            if( string.IsNullOrWhiteSpace( tenantId ) ) throw new ArgumentException( "Value cannot be null or whitespace.", nameof( tenantId ) );

            var client      = new Client( keyPair );
            var serverToken = client.AcquireServerTokenByTenant( tenantId );

            return new Uploader( serverToken, keyPair );
        }


        public UploadResponse Upload( FileInfo file, FileType fileType )
        {
            Log.Debug( $"Upload {file.FullName}..." );

            if( !file.Exists ) throw new FileNotFoundException( $"File {file} does not exist!" );

          
            // The signature is made over the server token, not over the file content.
            byte[] signature = ServerToken.Sign( KeyPair );

            var typeString = fileType.ToString().ToLowerInvariant();
            var token      = ServerToken.ToString( "G" );
            var sig        = signature.ToHexString().ToUriComponent();

            // A FileType member is sent as its lower-cased name, and the hex signature goes
            // through ToUriComponent before it enters the query string.
            var uploadUrl = $"{Client.ApiUrl}/upload/{typeString}/{token}?signature={sig}";

            return FileUploader.SendFile( file.FullName, uploadUrl );
        }


        private class Cmd
        {
            public Cmd( FileInfo file )
            {
                if( file == null ) throw new ArgumentNullException( nameof( file ) );

                // Refresh makes the existence check and metadata reflect the disk now, not when
                // the FileInfo was created.
                file.Refresh();

                if( !file.Exists ) throw new FileNotFoundException( "File does not exist!?", file.FullName );

                FileName = file.Name;
                FileSize = file.Length;
                FileDate = file.LastWriteTimeUtc.ToJavaMilliseconds();
                FileHash = Hasher.ComputeHash( file ).ToHexString();
            }


            public long FileDate { get; }
            public string FileHash { get; }
            public string FileName { get; }
            public long FileSize { get; }
            /// <summary>
            /// Serialized with the other public properties, so every command carries "upload".
            /// </summary>
            public string Command { get; } = "upload";


            public byte[] ToByteArray()
            {
                // Formatting.None gives compact JSON with no whitespace; its UTF-8 bytes are the
                // result.
                var json = JsonConvert.SerializeObject( this, Formatting.None );

                CmdLog.Debug( json );

                return Encoding.UTF8.GetBytes( json );
            }


            private static readonly ILog CmdLog = LogManager.GetLogger( nameof( Cmd ) );
        }
    }
}
