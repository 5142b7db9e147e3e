using System;

namespace Belmeto.Sys {
    /// <summary>
    /// Java-style time values: milliseconds since 1970-01-01 00:00 UTC.
    /// </summary>
    public static class DateTimeExtensions {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Like Java's Date.getTime(). Local and unspecified times are converted to UTC first.
        /// </summary>
        public static long ToJavaMilliseconds(this DateTime dateTime) {
            return (dateTime.ToUniversalTime().Ticks - UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Like Java's System.currentTimeMillis(): the current time; the receiver is not used.
        /// </summary>
        public static long CurrentTimeMillis(this DateTime dateTime) {
            return DateTime.UtcNow.ToJavaMilliseconds();
        }
    }
}
