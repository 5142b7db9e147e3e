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
        /// the loading happens inside AddRange, and any failing key makes the whole call throw
        /// after the pairs loaded before it are disposed.
        /// </summary>
        public static T Create<T>() where T : KeyPairList, new()
        {
            var names    = DirProvider.Current.GetKeyNames();
            var keyPairs = names.Select( RSAKeyPairFile.Load );

            var list = new T();

            try
            {
                list.AddRange( keyPairs );
            }
            catch
            {
                list.ForEach( keyPair => keyPair.Dispose() );
                throw;
            }

            return list;
        }


        private static readonly ILog Log = LogManager.GetLogger( nameof( KeyPairList ) );
    }
}
