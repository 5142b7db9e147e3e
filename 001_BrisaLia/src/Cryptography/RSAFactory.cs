using System;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace BrisaLia.Cryptography
{
    /// <summary>
    /// Reads PEM keys: a private key as "RSA PRIVATE KEY" (PKCS#1) or "PRIVATE KEY" (PKCS#8), a
    /// public key as "PUBLIC KEY" or "RSA PUBLIC KEY".
    /// </summary>
    public static class RSAFactory
    {
        public static RSACryptoServiceProvider LoadPrivateKeyFromPEM( FileInfo file )
        {
            using( var reader = file.OpenText() ) return LoadPrivateKeyFromPEM( reader );
        }


        public static RSACryptoServiceProvider LoadPublicKeyFromPEM( FileInfo file )
        {
            using( var reader = file.OpenText() ) return LoadPublicKeyFromPEM( reader );
        }


        internal static RSACryptoServiceProvider LoadPrivateKeyFromPEM( TextReader reader )
        {
            var pem = new PemReader( reader ).ReadObject();
            var key = (pem as AsymmetricCipherKeyPair)?.Private ?? pem as AsymmetricKeyParameter;

            if( !(key is RsaPrivateCrtKeyParameters privateKey) ) throw new CryptographicException( "PEM does not hold an RSA private key!" );

            return Create( DotNetUtilities.ToRSAParameters( privateKey ) );
        }


        internal static RSACryptoServiceProvider LoadPublicKeyFromPEM( TextReader reader )
        {
            var pem = new PemReader( reader ).ReadObject();
            var key = (pem as AsymmetricCipherKeyPair)?.Public ?? pem as AsymmetricKeyParameter;

            if( !(key is RsaKeyParameters publicKey) || publicKey.IsPrivate ) throw new CryptographicException( "PEM does not hold an RSA public key!" );

            return Create( DotNetUtilities.ToRSAParameters( publicKey ) );
        }


        internal static string ToPEM( object key )
        {
            using( var writer = new StringWriter() )
            {
                new PemWriter( writer ).WriteObject( key );

                return writer.ToString();
            }
        }


        private static RSACryptoServiceProvider Create( RSAParameters parameters )
        {
            var rsa = new RSACryptoServiceProvider();

            rsa.ImportParameters( parameters );

            return rsa;
        }
    }
}
