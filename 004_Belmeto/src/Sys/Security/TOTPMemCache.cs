/*
 * Keeps a thread-safe, process-wide record of whether each TOTP key is active, keyed by the key's
 * NormalizeTOTPKey form. The cache is consulted only when the info allows memory caching;
 * otherwise IsActive reports false and SetActive does nothing.
 */
using System.Collections.Concurrent;
using System;
using Belmeto;

namespace Belmeto.Sys.Security {
    internal class TOTPMemCache {
        protected static ConcurrentDictionary<string, Lazy<bool>>
            Cache =
                new ConcurrentDictionary<string, Lazy<bool>>();

        public static bool IsActive(
            TOTPInfoEx info) {
            if(info.AllowMemCache) {
                string key =
                    info.Key.NormalizeTOTPKey();
                if(Cache.TryGetValue(
                        key,
                        out Lazy<bool>? result)) {
                    return result.Value;
                }
            }
            // A key with no entry reports false, the same as an inactive key.
            return false;
        }

        public static void SetActive(
            TOTPInfoEx info,
            bool isActive) {
            if(info.AllowMemCache) {
                string key =
                    info.Key.NormalizeTOTPKey();
                // Both the add and the update paths store a new Lazy wrapping the captured flag,
                // so the latest call wins.
                Cache.AddOrUpdate(
                    key,
                    k => new Lazy<bool>(() => isActive),
                    (
                        k,
                        lazy) => new Lazy<bool>(() => isActive));
            }
        }
    }
}
