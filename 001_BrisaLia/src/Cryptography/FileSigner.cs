/*
 * Produces a text signature for one file with an RSA key pair and saves it next to the file with a
 * ".sig" suffix. GetSignatureText hashes the file through Hasher and signs that hash. It writes
 * name, size, hex hash and hex signature one per line, then signs those four lines together and
 * appends that second signature as a fifth line. WriteSignature only saves that text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BrisaLia.Cryptography
{
    internal class FileSigner
    {
        public FileSigner( string path ) : this( new FileInfo( path ) )
        {
            if( path == null ) throw new ArgumentNullException( nameof( path ) );
        }


        public FileSigner( FileInfo fileInfo )
        {
            FileInfo = fileInfo;

            if( fileInfo == null ) throw new ArgumentNullException( nameof( fileInfo ) );

            SigFileInfo = new FileInfo( FileInfo.FullName + ".sig" );
        }


        public FileInfo FileInfo { get; }

        public FileInfo SigFileInfo { get; }


        public string GetSignatureText( RSAKeyPair keyPair )
        {
            // Update
            FileInfo.Refresh();

            if( !FileInfo.Exists ) throw new FileNotFoundException( "File does not exist!", FileInfo.FullName );

            var sb        = new StringBuilder();
            var hashBytes = Hasher.ComputeHash( FileInfo );
            var fileSign  = keyPair.Sign( hashBytes );

            sb.AppendLine( FileInfo.Name );
            sb.AppendLine( $"{FileInfo.Length}" );
            sb.AppendLine( $"{hashBytes.ToHexString()}" );
            sb.AppendLine( $"{fileSign.ToHexString()}" );

            // The signed text includes each line's trailing Environment.NewLine, so a verifier
            // must rebuild the four lines byte for byte, newlines included.
            var dataString = sb.ToString();
            var dataSign   = keyPair.Sign( Encoding.UTF8.GetBytes( dataString ) );

            sb.AppendLine( $"{dataSign.ToHexString()}" );


            return sb.ToString();
        }


        public FileInfo WriteSignature( RSAKeyPair keyPair )
        {
            var signatureText = GetSignatureText( keyPair );
            var sigPath       = SigFileInfo;

            // WriteAllText replaces any existing .sig file.
            File.WriteAllText( sigPath.FullName, signatureText );

            return sigPath;
        }
    }
}
