/*
 * Extends TOTP key and identity data with image settings: a pixels-per-module size that defaults
 * to 8, and an optional bitmap overlay.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace Belmeto.Sys.Security {
    [Serializable]
    internal class TOTPImageInfo : TOTPInfo {
        public int PixelsPerModule { get; set; } = 8;

        #region Constructors

        public TOTPImageInfo(string key, string identity) : base(key, identity) {
        }

        #endregion

        #region Public Properties

        public Bitmap? Overlay { get; set; }

        #endregion
    }
}
