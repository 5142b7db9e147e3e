using System;
using System.IO;
using System.Linq;

namespace BrisaLia.Cryptography
{
    public static class PemKeyUtils
    {
        /// <summary>
        /// Set through Defaults.SuperVerbose; prints what GetRawContent reads.
        /// </summary>
        public static bool verbose = false;


        /// <summary>
        /// The base64 body of a PEM file, decoded: the lines between "-----BEGIN" and "-----END",
        /// without the header lines that some forms carry.
        /// </summary>
        public static byte[] GetRawContent( string path )
        {
            if( path == null ) throw new ArgumentNullException( nameof( path ) );

            var lines = File.ReadAllLines( path ).Select( l => l.Trim() ).ToArray();
            var begin = Array.FindIndex( lines, l => l.StartsWith( "-----BEGIN" ) );
            var end   = Array.FindIndex( lines, l => l.StartsWith( "-----END" ) );

            if( begin < 0 || end < begin ) throw new FormatException( $"{path} is not a PEM file!" );

            var body = string.Concat( lines.Skip( begin + 1 ).Take( end - begin - 1 ).Where( l => !l.Contains( ":" ) ) );
            var raw  = Convert.FromBase64String( body );

            if( verbose ) Console.WriteLine( $"{lines[begin]} {path}: {raw.Length} bytes" );

            return raw;
        }
    }
}
