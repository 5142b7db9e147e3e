/*
 * Decides whether a caller may proceed by checking a cached "active" state for a key and, when
 * needed, asking a user callback. TOTPHelper.CheckAllowed first lets TOTPCacheHelper.HandleCaches
 * fill Info.IsActive, trying TOTPMemCache and then TOTPCache. Depending on UIMode it then returns
 * that state or calls UIFunc, and SetActive writes the answer back to both layers. TOTPCache holds
 * a process-wide dictionary keyed by the normalized key, plus a per-key file containing the code
 * for today's date, so a stored file stays valid only for the day it was written. Default throws
 * until Assign has been called.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Belmeto.Sys.Security {
    internal class TOTPCache
    {
        /// <summary>
        /// Normalized key; it is both the static Cache key and the input to the cache file name.
        /// </summary>
        private readonly string _key;

        /// <summary>
        /// Any failure while locating or reading the file is swallowed, leaving File and FileCode
        /// null, which IsActive then treats as not active.
        /// </summary>
        public TOTPCache(string key)  {
            _key = key.NormalizeTOTPKey();
            try  {
                File = KeyCacheFile(_key);
                if (File.Exists)
                    FileCode = System.IO.File.ReadAllText(File.FullName);
            }
            catch (Exception) {
                // ignored
            }
        }

        public DateTime Created { get; } = DateTime.Now;

        public FileInfo File { get; }

        public string FileCode { get; }

        /// <summary>
        /// Midnight of the current day, so Write and IsValid compute the same code all day; a file
        /// written on an earlier day fails IsValid and is deleted.
        /// </summary>
        private static DateTime CacheDate => DateTime.Today;

        /// <summary>
        /// Checks the code against the current TOTP, not the day code; a success is recorded only
        /// in the static Cache, and no file is written.
        /// </summary>
        public bool CheckValidNow(string code)
        {
            var res = new TOTP(_key).IsValid(code);
            if (res)
            {
                Cache.TryAdd(_key, new Lazy<bool>(() => true));
            }

            return res;
        }

        public void Discard() {
            FileInfo file = KeyCacheFile(_key);
            if (file.Exists)
                System.IO.File.Delete(file.FullName);
            Lazy<bool> lazyValue;
            Cache.TryRemove(_key, out lazyValue);
        }

        /// <summary>
        /// Checks the shared memory entry first; the file code is consulted only when allowDayCache
        /// is set, and a stale file is deleted. Any exception yields false.
        /// </summary>
        public bool IsActive(bool allowDayCache) {
            try {
                if (Cache.ContainsKey(_key))
                    return true;
                if (allowDayCache)
                    if (!string.IsNullOrWhiteSpace(FileCode)) {
                        if (IsValid(FileCode)) {
                            Cache.TryAdd(_key, new Lazy<bool>(() => true));
                            return true;
                        }
                        System.IO.File.Delete(File.FullName);
                    }
                return false;
            }
            catch (Exception) {
                // ignored
                return false;
            }
        }

        public void Write(string code) {
            System.IO.File.WriteAllText(KeyCacheFile(_key).FullName, code);
        }
        /// <summary>
        /// Stores today's day code, the value IsValid later compares against.
        /// </summary>
        public void Write()
        {
            string code = new TOTP(_key).GetTOTPCode(CacheDate);
            System.IO.File.WriteAllText(KeyCacheFile(_key).FullName, code);
        }

        /// <summary>
        /// Shared by every instance; only the presence of a key matters, since every stored value
        /// is true.
        /// </summary>
        protected static ConcurrentDictionary<string, Lazy<bool>> Cache = new ConcurrentDictionary<string, Lazy<bool>>();

        /// <summary>
        /// The file name is the first seven characters of the SHA-256 string of the normalized key,
        /// so keys differing only in case or spaces share one file. The folder is created if
        /// missing.
        /// </summary>
        private static FileInfo KeyCacheFile(string key)
        {
            key = key.NormalizeTOTPKey();
            string hashPrefix = Utilities.ComputeSHA256(key).Substring(0, 7);
            var res = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create), "ZaldaTor", $"{hashPrefix}.totp"));
            if (res.Directory != null && !res.Directory.Exists)
            {
                Directory.CreateDirectory(res.Directory.FullName);
            }

            return res;
        }

        private bool IsValid(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return false;
            }

            var todayCode = new TOTP(_key).GetTOTPCode(CacheDate);
            return todayCode.Equals(code,StringComparison.Ordinal);
        } 
    }

    internal class TOTPCacheHelper
    {
        /// <summary>
        /// Memory cache first; TOTPCache is only built (and its file read) when that misses.
        /// </summary>
        public static bool IsActive(TOTPInfoEx info) {
            var res = TOTPMemCache.IsActive(info);
            if (!res) {
                var cache = new TOTPCache(info.Key);
                res = cache.IsActive(info.AllowDayCache);
            }

            return res;
        }

        /// <summary>
        /// The file layer is touched only when AllowDayCache is set: true writes today's code,
        /// false deletes the file and the shared entry.
        /// </summary>
        public static void SetActive(TOTPInfoEx info, bool isActive) {
            TOTPMemCache.SetActive(info, isActive);
            if (info.AllowDayCache) {
                var cache = new TOTPCache(info.Key);
                if (isActive) {
                    cache.Write();
                } else {
                    cache.Discard();
                }
            }
        }

        /// <summary>
        /// Writes the result back to TOTPMemCache, so a hit found only in the file is promoted to
        /// memory.
        /// </summary>
        internal static bool HandleCaches(TOTPInfoEx info) {
            info.IsActive = IsActive(info);
            TOTPMemCache.SetActive(info, info.IsActive);
            return info.IsActive;
        }
    }

    internal static class TOTPExtensions
    {
        /// <summary>
        /// Lowercases, drops spaces, then trims; "AB CD " gives "abcd", and null stays null.
        /// </summary>
        public static string NormalizeTOTPKey(this string key)
        {
            return key?.ToLower().Replace(" ", string.Empty).Trim();
        }
    }

    public class TOTPHelper : ITOTPHelper {
        private static ITOTPHelper _default;
        private TOTPInfoEx _info;

        public TOTPHelper(TOTPInfoEx info, Func<TOTPInfoEx, bool> uiFunc) {
            if (info == null) {
                throw new ArgumentNullException("info");
            }
            Info = info;

            UIFunc = uiFunc;
        }

        /// <summary>
        /// Throws ConfigurationErrorsException until Assign has set a helper.
        /// </summary>
        public static ITOTPHelper Default {
            get {
                if (_default == null) {
                    throw new System.Configuration.ConfigurationErrorsException($"{nameof(TOTPHelper)}.{nameof(Default)} is not set!");
                }

                return _default;
            }

            private set {
                if (value == null) {
                    throw new ArgumentNullException(nameof(value));
                }

                _default = value;
            }
        }

        public TOTPInfoEx Info {
            get { return _info; }
            set {
                if (value == null) {
                    throw new ArgumentNullException(nameof(value));
                }
                _info = value;
            }
        }

        public Func<TOTPInfoEx, bool> UIFunc { get; set; }

        #region Methods

        public static void Assign(TOTPInfoEx info, Func<TOTPInfoEx, bool> uiFunc) {
            var helper = new TOTPHelper(info, uiFunc);
            Assign(helper);
        }

        public bool CheckAllowed() {
            return CheckAllowed(Info.UIMode);
        }

        /// <summary>
        /// UIMode is swapped only for this call and restored in finally, even if the callback
        /// throws. None returns the cached state without UI, Auto returns true when cached, and
        /// Forced always asks UIFunc; without a callback the result is false.
        /// </summary>
        public bool CheckAllowed(TOTPUIMode ui) {
            if (Info == null) {
                throw new ArgumentNullException("Info");
            }

            var oldMode = Info.UIMode;
            try {
                Info.UIMode = ui;
                TOTPCacheHelper.HandleCaches(Info);
                if (Info.UIMode == TOTPUIMode.None)
                    return Info.IsActive;
                if (Info.UIMode != TOTPUIMode.Forced && Info.IsActive) {
                    return true;
                }
                if (UIFunc == null) {
                    return false;
                }

                // The callback's answer, true or false, is saved to the caches so later checks
                // reuse it.
                var res = UIFunc(Info);
                TOTPCacheHelper.SetActive(Info, res);
                return res;
            }
            finally {
                Info.UIMode = oldMode;
            }
        }

        /// <summary>
        /// Uses a fresh TOTPCache and leaves Info.IsActive unchanged.
        /// </summary>
        public bool CheckValid(string code)
        {
            return new TOTPCache(Info.Key).CheckValidNow(code);
        }

        /// <summary>
        /// Always runs in None mode, so UIFunc is never called.
        /// </summary>
        public bool IsAllowed() {
            return CheckAllowed(TOTPUIMode.None);
        }

        private static void Assign(TOTPHelper totpHelper) {
            if (totpHelper == null) {
                throw new ArgumentNullException(nameof(totpHelper));
            }
            Default = totpHelper;
        }

        #endregion
    }
}
