/*
 * Produces six-digit time-based one-time passwords from a Base32 secret and renders that secret as
 * a provisioning QR image. Assigning SecretKey re-derives SecretKeyBytes, SecretKeyHex and
 * SecretKeyBase32, and Code hashes SecretKeyBytes together with a count of 30-second steps. The QR
 * path runs from GetQRLink to GetQRCodeBitmap, which encodes the link, draws Overlay and attaches
 * JSON metadata, and then to SaveQRCode. Identity must be set before any QR method runs, because
 * Uri.EscapeDataString rejects null.
 */
using Belmeto;
using Belmeto.Imaging;
using QRCoder;
using Belmeto.Text;
using Newtonsoft.Json;
using log4net;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Belmeto.Sys.Security {
    /// <summary>
    /// TOTP
    /// </summary>
    public class TOTP {
        #region Fields

        private static readonly ILog Log =
            LogManager.GetLogger(
                nameof(TOTP));

        private string? _secretKey;

        #endregion

        #region Constructors

        public TOTP(): this(null) {
        }

        public NAnchorStyles OverlayPosition { get; set; } = NAnchorStyles.Right;

        /// <summary>
        /// Pixel width of one QR module; it also scales the overlay padding in DrawOverlay.
        /// </summary>
        public int PixelsPerModule { get; set; } = 8;

        public TOTP(string secretKey) {
            SecretKey = secretKey ?? GetRandomSecretKey();
        }

        #endregion

        #region Public Properties

        public string Code => GetTOTPCode();

        public string Identity { get; set; }

        public Bitmap? Overlay { get; set; }

        public string SecretKey {
            get => _secretKey!;
            // Every assignment, including the one in the constructor, re-derives the byte, hex and
            // formatted Base32 forms.
            set {
                _secretKey = value;
                SecretKeyChanged();
            }
        }

        public string SecretKeyBase32 { get; private set; }

        public byte[] SecretKeyBytes { get; private set; }

        public string SecretKeyHex { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Takes twenty bytes from the cryptographic generator and returns them in the spaced
        /// lowercase form that FormatSecretString produces.
        /// </summary>
        public static string GetRandomSecretKey() {
            using (RandomNumberGenerator crypto = RandomNumberGenerator.Create()) {
                byte[] bytes = new byte[20];
                crypto.GetBytes(bytes);

                return FormatSecretString(bytes);
            }
        }

        public Bitmap GetQRCodeBitmap() {
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            string qrCodeLink = GetQRLink();
            // Level H is the highest QR error-correction level, so it leaves the most room for
            // modules hidden under the overlay.
            var qrCodeData = qrGenerator.CreateQrCode(
                qrCodeLink,
                QRCodeGenerator.ECCLevel.H,
                false);

            // The final true draws the quiet-zone border that the padding in DrawOverlay allows
            // for.
            Bitmap qrCodeImage = new QRCode(qrCodeData).GetGraphic(
                PixelsPerModule,
                Color.Black,
                Color.White,
                true);

            DrawOverlay(qrCodeImage);

            // libgdiplus (Mono) refuses property items on a bitmap drawn in memory but takes them on a
            // decoded one, so the image passes through PNG once; the stream stays open with the bitmap.
            var png = new MemoryStream();
            qrCodeImage.Save(png, ImageFormat.Png);
            qrCodeImage.Dispose();
            qrCodeImage = new Bitmap(png);

            string txt = JsonConvert.SerializeObject(
                new { User = "morwen", Data = new { SecretKeyBase32, Identity, qrCodeLink } });

            CreateProperty(qrCodeImage, (int)NPropertyTag.ExifUserComment, txt);
            return qrCodeImage;
        }

        public string GetQRCodeUrl() {
            string qrLink = GetQRLink();
            string urlencodedChl = Uri.EscapeDataString(qrLink);

            return
                $"https://www.google.com/chart?chs=200x200&chld=M|0&cht=qr&chl={urlencodedChl}";
        }

        /// <summary>
        /// Spaces are removed from the secret, so "abcd efgh" becomes secret=abcdefgh, and Identity
        /// becomes the percent-encoded path.
        /// </summary>
        public string GetQRLink() {
            string accountTitleUrlEncoded =
                Uri.EscapeDataString(Identity);

            return
                $"otpauth://totp/{accountTitleUrlEncoded}?secret={SecretKeyBase32.Replace(" ", string.Empty)}";
        }

        /// <summary>
        /// Compares exactly, with invariant culture, against the one code that Code gives at call
        /// time; no neighbouring time steps are tried.
        /// </summary>
        public bool IsValid(string totp) {
            return Code.Equals(
                totp,
                StringComparison.InvariantCulture);
        }

        /// <summary>
        /// The temp file is renamed with the extension for the format, or kept without one when
        /// none is known, and then overwritten; the caller owns the returned path.
        /// </summary>
        public string SaveQRCode(ImageFormat imageFormat) {
            var filenameToCreate = Path.GetTempFileName();
            var newFilename = filenameToCreate + (ImagingHelper.GetDefaultFilenameExtension(imageFormat) ?? string.Empty);
            Log.Debug(newFilename);
            File.Move(filenameToCreate, newFilename);
            SaveQRCode(imageFormat, newFilename);
            return newFilename;
        }

        public void SaveQRCode(ImageFormat imageFormat, string targetFilename) {
            using (Bitmap newMap = GetQRCodeBitmap()) {
                newMap.Save(targetFilename, imageFormat);
            }
        }

        public override string ToString() {
            return Code;
        }

        #endregion

        #region Internal Methods

        internal string GetTOTPCode(DateTime onDate) {
            // Milliseconds become whole 30-second steps: for example, 95,000 ms gives 95 s, and
            // integer division then gives 3.
            long timestamp = onDate.ToJavaMilliseconds() / 1000L / 30;
            return
                CalculateOneTimePassword(
                    SecretKeyBytes,
                    timestamp);
        }

        #endregion

        #region Private Methods

        private static string CalculateOneTimePassword(
            string secretHex,
            string timestampHex) {
            byte[] secret = secretHex.HexToByteArray();
            long timestamp = timestampHex.HexToLong();

            return CalculateOneTimePassword(secret, timestamp);
        }

        private static string CalculateOneTimePassword(
            byte[] secret,
            long timestamp) {
            // The counter enters the HMAC as eight bytes; reversing the output of BitConverter
            // gives big-endian order on little-endian hosts, so step 3 becomes seven zero bytes
            // followed by 03.
            byte[] data = BitConverter.GetBytes(timestamp).Reverse().ToArray();
            byte[] hash;
            using (var hmac = new HMACSHA1(secret)) {
                hash = hmac.ComputeHash(data);
            }

            // The low four bits of the last hash byte choose a start of at most 15, so reading
            // four bytes stays inside the 20-byte SHA-1 hash.
            int offset = hash.Last() & 0x0F;

            // The top bit of the first byte is masked off, so the 31-bit value is never negative.
            int binary =
                ((hash[offset] & 0x7F) << 24) | ((hash[offset + 1] & 0xFF) << 16)
                                              | ((hash[offset + 2] & 0xFF) << 8)
                                              | (hash[offset + 3] & 0xFF);

            // Keeps the last six decimal digits and pads on the left: 1,234,567,890 gives 567890,
            // and 1,234 gives 001234.
            return (binary % 1000000).ToString().PadLeft(6, '0');
        }

        private static string FormatSecretString(byte[] bytes) {
            string raw = Base32.ToBase32String(bytes);

            // Adds a space after each group of four characters only while at least four more
            // follow, so abcdefghij becomes abcd efghij.
            Regex r =
                new Regex(
                    "(.{4})(?=.{4})",
                    RegexOptions.Compiled);
            const string replace = "$1 ";

            return r.Replace(raw.ToLowerInvariant(), replace);
        }

        private void CreateProperty(Bitmap bitmap,
            int id,
            string data)
        {
            PropertyItem pi = NPropertyItem.Create((NPropertyTag)id,
                NPropertyItem.PropertyTypes.ASCII,
                data);
            bitmap.SetPropertyItem(pi);
        }

        private void DrawOverlay(Bitmap target) {
            if(Overlay == null) {
                return;
            }
            // The padding is four modules, so at the default 8 px per module the overlay sits 32
            // px from the chosen edge.
            int padding = 4 * PixelsPerModule;
            Size targetSize = target.Size;
            Size overlaySize = Overlay.Size;

            // Left is tested before Right, so if both flags are set, Left wins; with neither flag,
            // the overlay is centred horizontally.
            var x = OverlayPosition.HasFlag(NAnchorStyles.Left) ? padding :
                OverlayPosition.HasFlag(NAnchorStyles.Right) ? targetSize.Width - padding - overlaySize.Width :
                targetSize.Width / 2 - overlaySize.Width / 2;

            var y = OverlayPosition.HasFlag(NAnchorStyles.Top) ? padding :
                OverlayPosition.HasFlag(NAnchorStyles.Bottom) ? targetSize.Height - padding - overlaySize.Height :
                targetSize.Height / 2 - overlaySize.Height / 2;

            using Graphics g = Graphics.FromImage(target);
            g.DrawImage(Overlay, new Point(x, y));
            g.Save();
        }

        private string GetTOTPCode() {
            long timestamp =
                DateTime.MinValue.CurrentTimeMillis() / 1000L / 30;

            return
                CalculateOneTimePassword(
                    SecretKeyBytes,
                    timestamp);
        }

        private void SecretKeyChanged() {
            // Spaces are stripped and letters uppercased before decoding, so the spaced lowercase
            // form can be assigned back in.
            string normalizedKey = SecretKey.Replace(" ", string.Empty)
                .ToUpperInvariant();
            SecretKeyBytes = Base32.FromBase32String(normalizedKey);
            SecretKeyHex = BitConverter.ToString(SecretKeyBytes)
                .Replace("-", string.Empty);
            SecretKeyBase32 = FormatSecretString(SecretKeyBytes);
        }

        #endregion
    }
}
