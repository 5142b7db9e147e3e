/*
 * Computes SHA-256 digests of byte arrays, streams and files, and each call creates and disposes
 * its own SHA256Managed. The static constructor resolves the algorithm and its OID by name and
 * throws if either is missing, which shows up as a TypeInitializationException on first use of the
 * class.
 */
using System.IO;
using System.Security;
using System.Security.Cryptography;

namespace BrisaLia.Cryptography
{
    public class Hasher
    {
        static Hasher()
        {
            Name      = "SHA256";
            Algorithm = HashAlgorithm.Create( Name );

            if( Algorithm == null ) throw new SecurityException( $"{Name} not supported!??" );

            OID = CryptoConfig.MapNameToOID( Name );

            if( OID == null ) throw new SecurityException( $"{Name} OID not found!??" );
        }


        public static readonly HashAlgorithm Algorithm;
        public static readonly string        Name;

        public static readonly string OID;


        public static byte[] ComputeHash( byte[] data )
        {
            using( var managed = new SHA256Managed() ) return managed.ComputeHash( data );
        }


        public static byte[] ComputeHash( Stream stream )
        {
            using( var managed = new SHA256Managed() ) return managed.ComputeHash( stream );
        }


        public static byte[] ComputeHash( FileInfo file )
        {
            // FileShare.Read lets other readers in, but the open fails while another handle holds
            // the file for writing.
            using( var fs = new FileStream( file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read ) ) return ComputeHash( fs );
        }
    }
}
