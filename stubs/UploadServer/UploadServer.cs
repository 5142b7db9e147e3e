// Stand-in for the upload server that BrisaLia's Client and FileUploader call, which cannot be had here.
// It listens on 127.0.0.1 only and does the real work of the two calls:
//   GET {server}/api/token/{thumbprint}?tenant=GUID | ?city=NAME   -> TokenResponse
//   PUT {server}/api/upload/{type}/{token}?signature=HEX           -> UploadResponse
// Keys are the *-public.pem files of a folder (the key store by default), found by KeyPath's thumbprint.
// A refusal is an ErrorResponse body, which Client.CheckError turns into a ServerException.
// Start: mono UploadServer.exe [-port N] [-keys DIR] [-store DIR]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Belmeto.Configuration;
using BrisaLia;
using BrisaLia.Cryptography;
using BrisaLia.Models;
using Newtonsoft.Json;

namespace UploadServer
{
    public class Server
    {
        private readonly ConcurrentDictionary<Guid, ServerToken> _tokens = new ConcurrentDictionary<Guid, ServerToken>();

        private readonly HttpListener _listener = new HttpListener();

        public Server( int port, DirectoryInfo keys, DirectoryInfo store )
        {
            Keys  = keys;
            Store = store;
            Store.Create();
            _listener.Prefixes.Add( $"http://127.0.0.1:{port}/" );
        }

        public DirectoryInfo Keys { get; }

        public DirectoryInfo Store { get; }

        public static void Main( string[] args )
        {
            string Arg( string name ) => args.SkipWhile( a => a != $"-{name}" ).Skip( 1 ).FirstOrDefault();

            PathHelper.Initialize( new string[0], ConfigFactory.RootDirChilds );
            var port   = int.Parse( Arg( "port" ) ?? "5080" );
            var keys   = new DirectoryInfo( Arg( "keys" ) ?? ConfigFactory.PathHelper.AssertFolder() );
            var store  = new DirectoryInfo( Arg( "store" ) ?? Path.Combine( Path.GetTempPath(), "UploadServer" ) );
            var server = new Server( port, keys, store );

            server.Start();
            Console.WriteLine( $"Listening on http://127.0.0.1:{port}, keys {keys.FullName}, store {store.FullName}" );
            server.Serve();
        }

        public void Start()
        {
            _listener.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        /// <summary>
        /// Answers requests one by one until Stop.
        /// </summary>
        public void Serve()
        {
            while( _listener.IsListening )
            {
                HttpListenerContext context;

                try { context = _listener.GetContext(); }
                catch( Exception ) when( !_listener.IsListening ) { return; }

                object reply;

                try { reply = Handle( context.Request ); }
                catch( Exception ex ) { reply = new ErrorResponse( ex.Message, ex.GetType().Name ); }

                Console.WriteLine( $"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery}: {(reply as ErrorResponse)?.Message ?? "ok"}" );

                var body = Encoding.UTF8.GetBytes( JsonConvert.SerializeObject( reply ) );
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write( body, 0, body.Length );
                context.Response.Close();
            }
        }

        private object Handle( HttpListenerRequest request )
        {
            var path  = request.Url.AbsolutePath.Trim( '/' ).Split( '/' );
            var query = HttpUtility.ParseQueryString( request.Url.Query );

            if( request.HttpMethod == "GET" && path.Length == 3 && path[0] == "api" && path[1] == "token" )
                return IssueToken( path[2], query["tenant"], query["city"] );

            if( request.HttpMethod == "PUT" && path.Length == 4 && path[0] == "api" && path[1] == "upload" )
                return Upload( path[2], path[3], query["signature"], request.InputStream );

            throw new InvalidOperationException( $"No such call: {request.HttpMethod} {request.Url.AbsolutePath}" );
        }

        private TokenResponse IssueToken( string thumbprint, string tenant, string city )
        {
            var key = FindKey( thumbprint ) ?? throw new UnauthorizedAccessException( $"Unknown key {thumbprint}" );

            if( string.IsNullOrWhiteSpace( tenant ) == string.IsNullOrWhiteSpace( city ) )
                throw new ArgumentException( "Either tenant or city is required!" );

            var token = !string.IsNullOrWhiteSpace( tenant )
                ? ServerToken.CreateByTenant( Guid.ParseExact( tenant, "D" ), key.Name )
                : ServerToken.CreateByCity( city, key.Name );

            _tokens[token.Value] = token;

            return new TokenResponse( token );
        }

        /// <summary>
        /// The signature must be the key's RSA SHA-256 signature over the token's 16 bytes, as
        /// Token.Sign makes it.
        /// </summary>
        private UploadResponse Upload( string type, string tokenText, string signature, Stream body )
        {
            if( !Guid.TryParseExact( tokenText, "D", out var value ) || !_tokens.TryGetValue( value, out var token ) )
                throw new UnauthorizedAccessException( $"Unknown token {tokenText}" );

            if( token.IsExpired ) throw new UnauthorizedAccessException( $"Token {tokenText} has expired" );

            using( var key = RSAKeyPairFile.Load( new FileInfo( Path.Combine( Keys.FullName, $"{token.KeyName}-public.pem" ) ) ) )
            {
                if( string.IsNullOrEmpty( signature ) || !key.VerifyData( value.ToByteArray(), signature.FromHexString() ) )
                    throw new UnauthorizedAccessException( "Bad signature" );
            }

            // The city and the type come from the caller, so characters a file name cannot hold become '_'.
            var name = $"{token.KeyName}_{token.City ?? token.Tenant.ToString( "D" )}_{type}_{value:N}.zip";
            var file = new FileInfo( Path.Combine( Store.FullName, string.Concat( name.Select( c => Path.GetInvalidFileNameChars().Contains( c ) ? '_' : c ) ) ) );

            using( var fs = file.Create() ) body.CopyTo( fs );

            return new UploadResponse( true, file.Name ) { App = typeof( Server ).Assembly.GetName().FullName };
        }

        private KeyPath FindKey( string thumbprint )
        {
            return Keys.GetFiles( "*-public.pem" )
                       .Select( fi => KeyPath.Create( fi ) )
                       .FirstOrDefault( kp => string.Equals( kp.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase ) );
        }
    }
}
