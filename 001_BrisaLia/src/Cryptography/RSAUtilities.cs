using System.Security.Cryptography;
using Org.BouncyCastle.Security;

namespace BrisaLia.Cryptography
{
    public static class RSAUtilities
    {
        /// <summary>
        /// Writes "name-private.pem" (PKCS#1) and "name-public.pem" into the key store and loads
        /// them back. Existing files are refused unless force is set.
        /// </summary>
        public static RSAKeyPairFile Generate( string name, bool force, int keySize )
        {
            var path = new KeyPairPath( name );

            if( !force )
            {
                path.Private.AssertNotExist();
                path.Public.AssertNotExist();
            }

            using( var rsa = new RSACryptoServiceProvider( keySize ) )
            {
                var keyPair = DotNetUtilities.GetRsaKeyPair( rsa );

                path.Private.Write( RSAFactory.ToPEM( keyPair.Private ) );
                path.Public.Write( RSAFactory.ToPEM( keyPair.Public ) );
            }

            return RSAKeyPairFile.Load( path );
        }
    }
}
