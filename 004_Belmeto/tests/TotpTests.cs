/*
 * Tests TOTP code generation and validation, base32 handling of secrets, the otpauth link and QR
 * image, and the day cache that TOTPHelper consults and fills. Each test instance gets a fresh
 * random key. Dispose discards that key's cache file and removes the ZaldaTor folder only if this
 * instance did not find it and it is now empty. The RFC 6238 vectors pin down the 30-second
 * time-step arithmetic against fixed UTC instants.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Belmeto.Imaging;
using Belmeto.Sys.Security;
using Belmeto.Text;
using Xunit;

namespace Belmeto.Tests
{
    public class TotpTests : IDisposable
    {
        /// <summary>
        /// The day cache lives in CommonApplicationData/ZaldaTor; the tests remove what they leave there.
        /// </summary>
        private static readonly string CacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZaldaTor");
        /// <summary>
        /// This is read when the instance is built, before any test writes a cache file, so Dispose
        /// removes only a folder this run created.
        /// </summary>
        private readonly bool _cacheDirExisted = Directory.Exists(CacheDir);
        private readonly string _key = TOTP.GetRandomSecretKey();

        public void Dispose()
        {
            new TOTPCache(_key).Discard();
            // Deleting only an empty folder keeps cache files that belong to other keys.
            if (!_cacheDirExisted && Directory.Exists(CacheDir) && Directory.GetFileSystemEntries(CacheDir).Length == 0)
            {
                Directory.Delete(CacheDir);
            }
        }

        [Fact]
        public void RandomSecretGivesValidCodeAndQrCodeWithProperty()
        {
            // Eight groups of four base32 characters make 32 characters, i.e. 32 × 5 = 160 bits, a
            // 20-byte secret, shown in lower case.
            Assert.Matches("^([a-z2-7]{4} ){7}[a-z2-7]{4}$", _key);
            // A solid red 40×40 overlay gives a colour that can be found again in the rendered QR
            // image.
            var totp = new TOTP(_key) { Identity = "alice@example.org", Overlay = new Bitmap(40, 40) };
            using (var g = Graphics.FromImage(totp.Overlay)) g.Clear(Color.Red);
            Assert.True(totp.IsValid(totp.Code));
            // The @ of the identity must appear percent-encoded as %40, and the secret without its
            // spaces.
            Assert.StartsWith("otpauth://totp/alice%40example.org?secret=" + _key.Replace(" ", ""), totp.GetQRLink());

            // SaveQRCode returns the path of the written file, which the test deletes itself.
            string file = totp.SaveQRCode(ImageFormat.Png);
            Assert.True(new FileInfo(file).Length > 0);
            File.Delete(file);
            using (var bitmap = totp.GetQRCodeBitmap())
            {
                // The QR link is expected to be embedded in the image's Exif user comment.
                Assert.Contains(totp.GetQRLink(), NPropertyItem.GetStringValue(NPropertyTag.ExifUserComment, bitmap));
                // The overlay sits on the right edge (4 modules in), centred vertically.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(bitmap.Width - 4 * 8 - 20, bitmap.Height / 2).ToArgb());
            }
        }

        /// <summary>
        /// RFC 6238 appendix B (SHA-1), the last six digits; 1111111139 shares the 30 s step of 1111111111.
        /// </summary>
        [Theory]
        [InlineData(59L, "287082")]
        [InlineData(1111111109L, "081804")]
        [InlineData(1111111111L, "050471")]
        [InlineData(1111111139L, "050471")]
        [InlineData(20000000000L, "353130")]
        public void CodesFollowRfc6238TimeSteps(long unixSeconds, string code)
        {
            // The RFC test seed is the 20 ASCII bytes of "12345678901234567890", converted to
            // base32 because the constructor takes a base32 secret.
            var totp = new TOTP(Base32.ToBase32String(Encoding.ASCII.GetBytes("12345678901234567890")));
            // Example: 59 s gives step 59 / 30 = 1, and 1111111139 / 30 truncates to the same
            // 37037037 as 1111111111.
            var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixSeconds);
            Assert.Equal(code, totp.GetTOTPCode(time));
        }

        [Fact]
        public void SecretsRoundTripThroughBase32()
        {
            // MZXW6YTBOI is the RFC 4648 base32 of "foobar", whose bytes are 66 6F 6F 62 61 72.
            var foobar = new TOTP("MZXW6YTBOI");
            Assert.Equal("666F6F626172", foobar.SecretKeyHex);
            Assert.Equal("mzxw 6ytboi", foobar.SecretKeyBase32);

            var random = new TOTP(_key);
            Assert.Equal(_key, random.SecretKeyBase32);
            // Upper case without any change of bytes shows that decoding ignores letter case and
            // the grouping spaces.
            Assert.Equal(random.SecretKeyBytes, new TOTP(random.SecretKeyBase32.ToUpperInvariant()).SecretKeyBytes);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(-1, false)]
        public void DayCacheAcceptsOnlyTodaysCode(int days, bool allowed)
        {
            var cache = new TOTPCache(_key);
            // The file holds the code for today shifted by days; yesterday's code (days = -1) must
            // be refused.
            File.WriteAllText(cache.File.FullName, new TOTP(_key).GetTOTPCode(DateTime.Today.AddDays(days)));
            var helper = new TOTPHelper(new TOTPInfoEx(_key, "bob") { AllowDayCache = true }, null);

            Assert.Equal(allowed, helper.IsAllowed());
            // A refused cache file is expected to be deleted, while an accepted one is kept.
            Assert.Equal(allowed, File.Exists(cache.File.FullName));
        }

        [Fact]
        public void UnlockThroughTheUiIsKeptInTheDayCache()
        {
            // With the memory cache off, only the day cache file can hold the unlock; the callback
            // returning true stands for a passed UI check.
            var info = new TOTPInfoEx(_key, "bob") { AllowDayCache = true, AllowMemCache = false };
            Assert.True(new TOTPHelper(info, i => true).CheckAllowed());

            Assert.Equal(new TOTP(_key).GetTOTPCode(DateTime.Today), new TOTPCache(_key).FileCode);
        }
    }
}
