/*
 * Holds fallback values for city, tenant, key name and key path, read once from a JSON config
 * file, and copies them into command objects that left those options blank. Instance loads the
 * config lazily on first use and keeps it for the rest of the process. HandleKeyNameValidation
 * settles which RSA key to use and installs it as the process-wide default key pair, which the
 * later upload step reads. HandleTenantValidation makes sure exactly one of tenant or city ends up
 * set and parses the tenant GUID. UploadBaseCommand.Validation calls key handling before tenant
 * handling.
 */
using System;
using System.IO;
using System.Linq;
using BrisaLia.Cryptography;
using log4net;
using Belmeto.Configuration;
using Newtonsoft.Json;

namespace BrisaLia.Tools.Commands
{
    /// <summary>
    /// With opt-in serialization only the JsonProperty members bind to the file, so TenantGuid_ and
    /// TenantOrCity are never read from or written to JSON.
    /// </summary>
    [JsonObject( MemberSerialization.OptIn )]
    internal class BaseConfig: ITenantOption, IKeyNameOption
    {
        private static readonly ILog Log = LogManager.GetLogger( "BaseConfig" );

        private static BaseConfig _instance;

        public BaseConfig()
        {
        }

        public static BaseConfig Instance
        {
            get
            {
                // The first read loads and caches the config, and later reads return the same
                // object. If Load throws, nothing is assigned, so the next read tries again.
                return _instance ?? (_instance = Load());
            }
        }

        [JsonProperty( "city" )]
        public string City{ get; set; }

        [JsonProperty( "key" )]
        public string KeyName{ get; set; }

        [JsonProperty( "keyPath" )]
        public string KeyPath{ get; set; }

        [JsonProperty( "tenant" )]
        public string Tenant{ get; set; }

        public Guid TenantGuid_ { get; set; }

        public string TenantOrCity
        {
            get
            {
                // An Empty TenantGuid_ means city mode and returns City as it is; otherwise the
                // GUID is returned in "D" form, 36 characters with hyphens.
                return TenantGuid_ == Guid.Empty ? City : TenantGuid_.ToString( "D" );
            }
        }

        /// <summary>
        /// Precedence for the key is: the target's KeyName, then the target's or the config's
        /// KeyPath, then the config's KeyName, then the only key in the store. Whichever wins,
        /// RSAKeyPair.Default ends up set or the method throws.
        /// </summary>
        public void HandleKeyNameValidation( IKeyNameOption target )
        {
            if( target == null )
                return;

            // The config path is only a fallback, so a path given on the command line is kept.
            if( string.IsNullOrWhiteSpace( target.KeyPath ) )
            {
                target.KeyPath = KeyPath;
            }

            // The key is loaded from the PEM path only while no name is known, so an explicit
            // command-line key name beats any path.
            if( string.IsNullOrWhiteSpace( target.KeyName ) && !string.IsNullOrWhiteSpace( target.KeyPath ) )
            {
                // load from path
                Log.Debug( $"Load key from {target.KeyPath}" );
                var key = RSAKeyPairFile.Load( new FileInfo( target.KeyPath ) );

                RSAKeyPair.SetDefaultKeyPair( key );
                target.KeyName = key.Name;
            }

            if( string.IsNullOrWhiteSpace( target.KeyName ) )
            {
                target.KeyName = KeyName;
            }

            // The store is searched only when no name came from any source. Exactly one stored key
            // is picked automatically; zero or several keys throw, because the choice would be
            // missing or ambiguous.
            if( string.IsNullOrWhiteSpace( target.KeyName ) )
            {
                Log.Debug( ConfigFactory.PathHelper.GetFilePath() );

                var list = KeyPairList.Create<KeyPairList>();
                Log.Debug( $"Keys found: {list.Count}" );

                if( list.Count == 1 )
                {
                    var key = list.First();

                    Log.Debug( $"Autoload key from store: {key.Name}" );
                    RSAKeyPair.SetDefaultKeyPair( key );
                }
                else
                {
                    if( list.Count == 0 )
                    {
                        throw new Exception( "key name not specified and no keys found!" );
                    }

                    throw new Exception( "key name not specified and multiple keys found!" );
                }

                target.KeyName = RSAKeyPair.Default.Name;
            }
            else if( RSAKeyPair.Default == null )
            {
                // key by name
                Log.Debug( $"Autoload key with name: {target.KeyName}" );
                var key = RSAKeyPairFile.Load( target.KeyName );
                RSAKeyPair.SetDefaultKeyPair( key );
            }

            if( RSAKeyPair.Default == null )
            {
                throw new Exception( "Unexpected error: key not loaded" );
            }

            // Thumbprints are logged only for file-based keys, and only for the parts the file
            // actually contains.
            var file = RSAKeyPair.Default as RSAKeyPairFile;
            if( file != null )
            {
                if( file.KeyTypes.HasFlag( RSAKeyType.Private ) )
                    Log.Debug( "private:" + file.Path.Private.Thumbprint );

                if( file.KeyTypes.HasFlag( RSAKeyType.Public ) )
                    Log.Debug( "public:" + file.Path.Public.Thumbprint );
            }
        }

        public void HandleTenantValidation( ITenantOption target )
        {
            if( target == null )
                return;

            // True when exactly one of Tenant and City is set on the target. In that case the
            // target's own choice is kept and config values are not mixed in.
            if( !string.IsNullOrWhiteSpace( target.Tenant ) != !string.IsNullOrWhiteSpace( target.City ) )
            {
                // accept if only one is set
            }
            else
            {
                // Reached when both are set or both are blank; only blank fields are filled from
                // config. For example, a target with neither set and a config with only a city
                // ends up with that city.
                if( string.IsNullOrWhiteSpace( target.Tenant ) )
                {
                    target.Tenant = Tenant;
                }

                if( string.IsNullOrWhiteSpace( target.City ) )
                {
                    target.City = City;
                }
            }

            // Rejects both set and both blank. This also catches a config that supplies both
            // values to a target that had neither.
            if( string.IsNullOrWhiteSpace( target.Tenant ) == string.IsNullOrWhiteSpace( target.City ) )
            {
                throw new Exception( "Only Tenant OR City is required!" );
            }

            if( !string.IsNullOrWhiteSpace( target.Tenant ) )
            {
                Guid guid;
                // Only the hyphenated 8-4-4-4-12 "D" layout is accepted, so braced or unhyphenated
                // GUIDs fail.
                if( !Guid.TryParseExact( target.Tenant, "D", out guid ) )
                {
                    throw new Exception( "Tenant guid format is invalid!" );
                }

                target.TenantGuid_ = guid;
            }
            else
            {
                // Resetting to Empty puts TenantOrCity and the uploader choice into city mode.
                target.TenantGuid_ = Guid.Empty;
            }
        }

        private static BaseConfig Load()
        {
            // Values come from the config file found through ConfigFactory.PathManager and are
            // filled into a fresh instance.
            var settings = new JsonConfigEx<BaseConfig>( ConfigFactory.PathManager );
            var instance = new BaseConfig();

            settings.Load( instance, false );

            return instance;
        }
    }
}
