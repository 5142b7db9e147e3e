using System.IO;
using System.Reflection;

namespace BrisaLia.Cryptography
{
    /// <summary>
    /// The program's own key pair, shipped inside this assembly (Cryptography/Keys).
    /// </summary>
    public static class RSAInternalKeyFactory
    {
        private static RSAKeyPair _applicationKeyPair;

        public static RSAKeyPair ApplicationKeyPair => _applicationKeyPair ?? (_applicationKeyPair = new RSAKeyPair( "application", RSAFactory.LoadPrivateKeyFromPEM( Open( "application-private.pem" ) ), RSAFactory.LoadPublicKeyFromPEM( Open( "application-public.pem" ) ) ) { SupressDispose = true });


        private static TextReader Open( string name )
        {
            return new StreamReader( Assembly.GetExecutingAssembly().GetManifestResourceStream( $"BrisaLia.Cryptography.Keys.{name}" ) );
        }
    }
}
