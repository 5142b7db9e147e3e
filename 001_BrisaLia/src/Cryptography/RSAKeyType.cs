using System;

namespace BrisaLia.Cryptography
{
    /// <summary>
    /// Which halves of a key pair are present; a full pair is Private | Public.
    /// </summary>
    [Flags]
    public enum RSAKeyType
    {
        None    = 0,
        Private = 1,
        Public  = 2
    }
}
