using System.Collections.Generic;
using System.Linq;
using BrisaLia.Tools;
using log4net;

namespace BrisaLia.Cryptography
{
    public class KeyPairList : List<RSAKeyPair>
    {
        // ReSharper disable once EmptyConstructor
        public KeyPairList() { }


        /// <summary>
        /// Loads one pair per key name, so DirProvider.Current must be set. The Select is lazy, so
        /// the loading happens inside AddRange, and any failing key makes the whole call throw.
        /// </summary>
        public static T Create<T>() where T : KeyPairList, new()
        {
            var names    = DirProvider.Current.GetKeyNames();
            var keyPairs = names.Select( RSAKeyPairFile.Load );

            var temp = new T();

            temp.AddRange( keyPairs );

            return temp;
        }


        private static readonly ILog Log = LogManager.GetLogger( nameof( KeyPairList ) );
    }
}
