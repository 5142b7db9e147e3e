/*
 * Locates and loads RSA key pairs stored as PEM files named "{name}-private.pem" and
 * "{name}-public.pem". KeyPath describes one file by name, type and full path, and handles
 * existence checks, loading, writing, deleting and a cached short thumbprint. KeyPairPath pairs
 * the private and public KeyPath for one name, built either from a bare name under
 * DirProvider.Current's keys folder or from either file of the pair. RSAKeyPairFile.Load turns a
 * KeyPairPath into RSA providers and keeps them only when loading succeeds.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BrisaLia.Tools;
using log4net;

namespace BrisaLia.Cryptography
{
    public class RSAKeyPairFile : RSAKeyPair
    {
        /// <summary>
        /// The base call reads path?.Name, so evaluating the base arguments does not dereference a
        /// null path.
        /// </summary>
        private RSAKeyPairFile( KeyPairPath path, RSACryptoServiceProvider privateRSA, RSACryptoServiceProvider publicRSA )
            : base( path?.Name, privateRSA, publicRSA )
        {
            if( path == null ) throw new ArgumentNullException( nameof( path ) );

            Path = path;
        }

        public KeyPairPath Path { get; }


        /// <summary>
        /// Both paths are resolved under DirProvider.Current's keys folder, so a provider must be
        /// set first.
        /// </summary>
        public static RSAKeyPairFile Load( string name )
        {
            return Load( new KeyPairPath( name ) );
        }


        /// <summary>
        /// A missing file yields a null provider rather than an error, so a pair with only one key
        /// file loads; the call throws only when both files are absent.
        /// </summary>
        public static RSAKeyPairFile Load( KeyPairPath path )
        {
            RSACryptoServiceProvider privateRSA = null;

            RSACryptoServiceProvider publicRSA = null;

            // Ownership flag that stays true until loading fully succeeds. Any exception,
            // including one from the public load after the private key was read, makes the finally
            // block dispose whatever was created.
            var disposeProviders = true;

            try
            {
                privateRSA = path.Private.LoadPEM();

                publicRSA = path.Public.LoadPEM();

                if( privateRSA == null && publicRSA == null )
                {
                    Log.Debug( $"Private key path: {path.Private.FullName}" );

                    Log.Debug( $"Public key path: {path.Public.FullName}" );

                    throw new Exception( $"Private and/or Public key not found for {path.Name}" );
                }

                // From here on the returned object holds the providers, and they are no longer
                // disposed here.
                disposeProviders = false;
            }
            finally
            {
                if( disposeProviders )
                {
                    privateRSA?.Dispose();

                    publicRSA?.Dispose();
                }
            }

            return new RSAKeyPairFile( path, privateRSA, publicRSA );
        }


        /// <summary>
        /// Accepts either file of a pair and derives the sibling from its name, e.g.
        /// keys/abc-public.pem also looks for keys/abc-private.pem.
        /// </summary>
        public static RSAKeyPairFile Load( FileInfo keyFilePath )
        {
            return Load( new KeyPairPath( keyFilePath ) );
        }


        private static readonly ILog Log = LogManager.GetLogger( nameof( RSAKeyPairFile ) );
    }


    public class KeyPairPath
    {
        public KeyPairPath( string keyName )
        {
            if( string.IsNullOrWhiteSpace( keyName ) ) throw new ArgumentException( "Value cannot be null or whitespace.", nameof( keyName ) );

            Name    = keyName;
            Private = new KeyPath( keyName, RSAKeyType.Private );
            Public  = new KeyPath( keyName, RSAKeyType.Public );
        }


        /// <summary>
        /// The given file fixes folder and name, and its type decides which slot it fills. Names
        /// outside the letters, digits and underscore allowed by KeyPath's pattern are rejected, so
        /// my-key-private.pem throws.
        /// </summary>
        public KeyPairPath( FileInfo fileInfo )
        {
            if( fileInfo == null ) throw new ArgumentNullException( nameof( fileInfo ) );

            var keyPath = KeyPath.Create( fileInfo );

            switch( keyPath.KeyType )
            {
                case RSAKeyType.Private:
                    Private = keyPath;
                    Public  = KeyPath.Create( fileInfo, RSAKeyType.Public );

                    break;

                case RSAKeyType.Public:
                    Private = KeyPath.Create( fileInfo, RSAKeyType.Private );
                    Public  = keyPath;

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            Name = keyPath.Name;
        }


        public string Name { get; }

        public KeyPath Private { get; }

        public KeyPath Public { get; }
    }


    public class KeyPath
    {
        /// <summary>
        /// GetPemPath runs before this body and needs DirProvider.Current.
        /// </summary>
        public KeyPath( string name, RSAKeyType keyType ) : this( name, new FileInfo( GetPemPath( name, keyType ) ), keyType )
        {
            if( name == null ) throw new ArgumentNullException( nameof( name ) );
        }


        public KeyPath( string name, FileInfo fileInfo, RSAKeyType keyType )
        {
            if( name == null ) throw new ArgumentNullException( nameof( name ) );
            if( fileInfo == null ) throw new ArgumentNullException( nameof( fileInfo ) );

            Name     = name;
            KeyType  = keyType;
            FullName = fileInfo.FullName;
            Log      = LogManager.GetLogger( $"{nameof( KeyPath )}-{Name}" );
        }


        public bool Exists => File.Exists;

        /// <summary>
        /// Only the path string is stored, and each access builds a fresh FileInfo, so Exists
        /// reflects the disk at the moment of the call.
        /// </summary>
        public FileInfo File => new FileInfo( FullName );

        public string FullName { get; }

        public RSAKeyType KeyType { get; }

        public string Name { get; }


        /// <summary>
        /// Computed on first read and cached, and Delete and Write clear it. A missing file gives
        /// null, which is not cached, so the next read tries again.
        /// </summary>
        public string Thumbprint => _thumbprint ?? (_thumbprint = GetThumbprint());


        private ILog Log { get; }


        public static FileInfo Assemble( DirectoryInfo folder, string name, RSAKeyType keyType )
        {
            if( folder == null ) throw new ArgumentNullException( nameof( folder ) );

            if( string.IsNullOrWhiteSpace( name ) ) throw new ArgumentException( "Value cannot be null or whitespace.", nameof( name ) );

            if( !Enum.IsDefined( typeof( RSAKeyType ), keyType ) ) throw new InvalidEnumArgumentException( nameof( keyType ), (int)keyType, typeof( RSAKeyType ) );

            // The type name is lower-cased and the name keeps its case, e.g. folder, "Abc", Public
            // gives folder/Abc-public.pem.
            return new FileInfo( Path.Combine( folder.FullName, $"{name}-{keyType.ToString().ToLowerInvariant()}.pem" ) );
        }


        /// <summary>
        /// A keyType of None means "take the type from the file name". The file name must still
        /// contain a valid type. The path is then rebuilt for the type used, so "abc-private.pem"
        /// with Public gives "abc-public.pem" in the same folder.
        /// </summary>
        public static KeyPath Create( FileInfo fileInfo, RSAKeyType keyType )
        {
            if( fileInfo == null ) throw new ArgumentNullException( nameof( fileInfo ) );

            // The pattern must match the whole name, ignoring case: letters, digits or underscore,
            // one dash, private or public, then .pem. Abc-PRIVATE.pem parses as name Abc, type
            // Private.
            var match = RxName.Match( fileInfo.Name );

            if( !match.Success ) throw new Exception( $"File name format ({fileInfo.Name}) is not suported for key! " );

            var name        = match.Groups[1].Value;
            var keyTypeName = match.Groups[2].Value.ToLowerInvariant();

            RSAKeyType matchType;

            if( keyTypeName == "private" ) matchType = RSAKeyType.Private;

            else if( keyTypeName == "public" ) matchType = RSAKeyType.Public;

            else throw new ArgumentOutOfRangeException( "KeyType", $"Invalid key type in file name! ({fileInfo.Name})" );

            keyType = keyType == RSAKeyType.None ? matchType : keyType;

            // Rebuilding also lower-cases the type part, so Abc-PRIVATE.pem becomes
            // Abc-private.pem.
            fileInfo = Assemble( fileInfo.Directory, name, keyType );

            return new KeyPath( name, fileInfo, keyType );
        }


        public static KeyPath Create( FileInfo fileInfo )
        {
            if( fileInfo == null ) throw new ArgumentNullException( nameof( fileInfo ) );

            return Create( fileInfo, RSAKeyType.None );
        }


        /// <summary>
        /// Throws Belmeto.NotFoundException when the file is missing, and AssertNotExist throws the
        /// same type when it is present.
        /// </summary>
        public void AssertExist()
        {
            if( Defaults.Debug ) Log.Debug( "Assert Exist..." );

            if( !Exists ) throw new Belmeto.NotFoundException( $"{KeyType} Key for {Name} does not exist!" );
        }


        public void AssertNotExist()
        {
            if( Defaults.Debug ) Log.Debug( "Assert Exist..." );

            if( Exists ) throw new Belmeto.NotFoundException( $"{KeyType} Key for {Name} is already exist!" );
        }


        public void Delete()
        {
            if( Defaults.Debug ) Log.Debug( "Delete..." );

            // FileInfo.Delete does not throw for a missing file, so the check that follows is what
            // reports a file that is still there.
            File.Delete();

            if( Exists ) throw new Belmeto.NotFoundException( $"Can not delete {KeyType} Key for {Name}!" );

            _thumbprint = null;
        }


        /// <summary>
        /// Returns null for an absent file, which Load relies on to accept pairs with one key file;
        /// otherwise RSAFactory reads the file according to KeyType.
        /// </summary>
        public RSACryptoServiceProvider LoadPEM()
        {
            RSACryptoServiceProvider result;

            if( !Exists )
                result = null;

            else
                switch( KeyType )
                {
                    case RSAKeyType.Private:
                        result = RSAFactory.LoadPrivateKeyFromPEM( File );

                        break;

                    case RSAKeyType.Public:
                        result = RSAFactory.LoadPublicKeyFromPEM( File );

                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

            return result;
        }


        public void Write( string pemString )
        {
            if( string.IsNullOrWhiteSpace( pemString ) ) throw new ArgumentException( "Value cannot be null or whitespace.", nameof( pemString ) );

            // Replaces the whole file, creating it if needed; the thumbprint is reset because the
            // content changed.
            System.IO.File.WriteAllText( FullName, pemString );

            _thumbprint = null;
        }


        private static string GetPemPath( string name, RSAKeyType type )
        {
            switch( type )
            {
                case RSAKeyType.Private:
                    return DirProvider.Current.KeysFolder.GetFilePath( false, $"{name}-private.pem" );

                case RSAKeyType.Public:
                    return DirProvider.Current.KeysFolder.GetFilePath( false, $"{name}-public.pem" );

                default:
                    throw new ArgumentOutOfRangeException( nameof( type ), type, null );
            }
        }
        
        
        private string GetThumbprint()
        {
            if( !Exists ) return null;

            var rawContent = PemKeyUtils.GetRawContent( File.FullName );
            var hash       = Hasher.ComputeHash( rawContent );

            // The thumbprint is the first 6 bytes of the SHA-256 digest of the PEM's raw content,
            // hex-encoded, so identical key contents give identical thumbprints.
            var result = hash.Take( 6 ).ToArray().ToHexString();

            if( Defaults.Verbose )
            {
                
                Log.Debug( $"{File} data is {rawContent.Length} length and the thumbprint is {result}" ); 
            }

            return result;
        }
        
        
        private string _thumbprint;


        private static readonly System.Text.RegularExpressions.Regex RxName = new System.Text.RegularExpressions.Regex( @"^([a-zA-Z0-9_]+)-(private|public)\.pem$", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline );
    }
}
