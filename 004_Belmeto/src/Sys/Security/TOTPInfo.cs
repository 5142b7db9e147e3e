/*
 * Holds a TOTP secret key and the identity it belongs to. The constructor rejects a null key but
 * accepts a null identity, and both properties stay settable afterwards.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Belmeto.Sys.Security {
    [Serializable]
    public class TOTPInfo {

        #region Constructors

        public TOTPInfo(
            string key,
            string identity) {
            if(key == null) {
                throw new ArgumentNullException(nameof(key));
            }
            Key = key;
            Identity = identity;
        }

        #endregion

        #region Public Properties

        public string Identity { get; set; }

        public string Key { get; set; }

        #endregion
    }
}
