/*
 * Holds the process-wide folder setup, a root PathHelper plus a keys folder, published once
 * through SetProvider and read everywhere else through Current. Key files are found by listing
 * *-private.pem and *-public.pem in the keys folder, and GetKeyNames reduces them to distinct key
 * names for key loading. Constructors chain from a location, a directory or a path string down to
 * one private constructor that asserts the root folder.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using Belmeto;
using Belmeto.Configuration;

namespace BrisaLia.Tools
{
    public class DirProvider
    {
        public enum FolderLocation
        {
            Exe,
            ProgramData,
            Server
        }


        /// <summary>
        /// Set only by SetProvider, at most once; Current throws while it is null.
        /// </summary>
        private static DirProvider _current;

        private string _keysFolderPath;

        public DirProvider( string root ) : this( new DirectoryInfo( root ) )
        {
            // The chained constructor has already set the keys folder from Helper.AssertFolder().
            // This body then replaces it with the root string exactly as given, so here the keys
            // folder is the root.
            KeysFolderPath = root;
        }


        protected DirProvider( FolderLocation location ) : this( GetDirectory( location ) ) { }


        protected DirProvider( DirectoryInfo root ) : this( new PathHelper( root.FullName ) ) { }


        private DirProvider( PathHelper helper )
        {
            if( helper == null ) throw new ArgumentNullException( nameof( helper ) );

            Helper = helper;

            KeysFolderPath = Helper.AssertFolder();
        }


        public static DirProvider Current
        {
            get
            {
                if( _current == null ) throw new Exception( $"{nameof( DirProvider )}.SetProvider() not called!" );

                return _current;
            }
        }

        public PathHelper Helper { get; }

        public PathHelper KeysFolder { get; private set; }

        public string KeysFolderPath
        {
            get => _keysFolderPath;
            protected set
            {
                // Setting the path also rebuilds KeysFolder, which keeps the two in step.
                _keysFolderPath = value;

                KeysFolder = new PathHelper( _keysFolderPath );
            }
        }


        public static void SetProvider( DirProvider provider )
        {
            if( provider == null ) throw new ArgumentNullException( nameof( provider ) );

            // A second call throws even with the same provider, so the global provider cannot be
            // swapped.
            if( _current != null ) throw new Exception( "Provider is already set!" );

            _current = provider;
        }


        public string GetKeyFilePath( string name )
        {
            // Builds the private-key file name under Helper's root rather than under KeysFolder.
            return Helper.GetFilePath( false, $"{name}-private.pem" );
        }


        public FileInfo[] GetKeyFiles()
        {
            return GetKeyFiles( KeysFolder.AssertFolder() );
        }


        /// <summary>
        /// A name is the part before the last '-', in its own case, deduplicated ignoring case:
        /// "Abc-private.pem" and "abc-public.pem" give one name, "Abc". A file named "-private.pem"
        /// gives an empty name and is dropped.
        /// </summary>
        public string[] GetKeyNames()
        {
            // GetKeyFiles lists private files before public ones and Distinct keeps the first
            // spelling, so with Abc-private.pem and ABC-public.pem the result is Abc.
            return GetKeyFiles()
                   .Select( fi => fi.Name.Substring( 0, fi.Name.LastIndexOf( "-", StringComparison.Ordinal ) ) )
                   .Where( s => s.Length > 0 )
                   .Distinct( StringComparer.OrdinalIgnoreCase )
                   .ToArray();
        }


        protected FileInfo[] GetKeyFiles( string folder )
        {
            Log.Debug( $"{nameof( GetKeyFiles )}: {folder}" );

            var info = new DirectoryInfo( folder );

            // Only the top folder is searched, never subfolders.
            return info.GetFiles( "*-private.pem", SearchOption.TopDirectoryOnly )
                   .Concat( info.GetFiles( "*-public.pem", SearchOption.TopDirectoryOnly ) )
                   .ToArray();
        }


        /// <summary>
        /// Maps the location to one of three static PathHelper instances and throws if the chosen
        /// one has not been initialised.
        /// </summary>
        private static PathHelper GetDirectory( FolderLocation location )
        {
            PathHelper helper;

            switch( location )
            {
                case FolderLocation.ProgramData:
                    helper = ConfigFactory.PathHelper;

                    break;

                case FolderLocation.Server:
                    helper = PathHelper.Common;

                    break;

                case FolderLocation.Exe:
                    helper = PathHelper.Exe;

                    break;

                default:
                    throw new ArgumentOutOfRangeException( nameof( location ), location, null );
            }

            if( helper == null ) throw new ArgumentNullException( $"{nameof( PathHelper )}", $"{nameof( PathHelper )} not initialized!?" );

            return helper;
        }


        private static readonly ILog Log = LogManager.GetLogger( nameof( DirProvider ) );
    }
}
