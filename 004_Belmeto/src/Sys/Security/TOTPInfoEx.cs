/*
 * Adds caching flags and a UI mode to TOTP key data. The two-argument constructor chains to the
 * three-argument one with TOTPUIMode.Auto. AllowMemCache defaults to true and AllowDayCache to
 * false, and IsActive can be set only within the assembly.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Belmeto.Sys.Security {
    [Serializable]
    public class TOTPInfoEx : TOTPInfo {
        public bool AllowMemCache { get; set; } = true;

        #region Constructors

        public TOTPInfoEx(
            string key,
            string identity) : this(key, identity, TOTPUIMode.Auto) {
        }

        public TOTPInfoEx(
            string key,
            string identity,
            TOTPUIMode uiMode) : base(key, identity) {
            UIMode = uiMode;
        }

        #endregion

        #region Public Properties

        public bool AllowDayCache { get; set; }

        public bool IsActive { get; internal set; }

        public TOTPUIMode UIMode { get; set; }

        #endregion
    }
}
