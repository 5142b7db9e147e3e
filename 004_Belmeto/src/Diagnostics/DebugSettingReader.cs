/*
 * Resolves a DebugMode for a namespace by reading static DebugMode fields of a class named
 * "<namespace>.NDebugSettings" that implements INDebugSettings, searched in every loaded assembly.
 * GetSetting returns any explicit mode unchanged. For Auto it builds one reader per namespace and
 * prefix, and that reader's constructor walks from the full namespace towards its first segment.
 * At each level the segments cut off so far become a field name, tried before the plain
 * "DebugMode" field. The walk stops at the first level that gives a value other than Auto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Belmeto.Diagnostics
{
    public class DebugSettingReader
    {
        /// <summary>
        /// Maps "namespace|prefix" to a resolved reader; a null and an empty prefix build the same
        /// key, which matches how FindSetting treats them alike.
        /// </summary>
        private static readonly Dictionary<string, DebugSettingReader> NsCache = new Dictionary<string, DebugSettingReader>();

        private DebugSettingReader(string ns, string fieldPrefix)
        {
            FieldPrefix = fieldPrefix;
            var nsParts = ns.Split('.');
            var i = nsParts.Length;
            var mode = DebugMode.Auto;
            while (i > 0)
            {
                var nsPart = nsParts.Take(i).ToArray();
                // The trailing segments dropped at this level, kept in their order; for "A.B.C"
                // the walk asks "A.B.C" with no name, then "A.B" with "C", then "A" with "BC".
                var cutPart = nsParts.Reverse().Take(nsParts.Length - i).Reverse().ToArray();
                mode = FindSetting(string.Join(".", nsPart), string.Join(string.Empty, cutPart));
                if (mode != DebugMode.Auto)
                {
                    break;
                }

                i--;
            }

            // Stays Auto when no level defines a usable field.
            DebugMode = mode;
        }

        protected DebugMode DebugMode { get; set; }

        protected string FieldPrefix { get; set; }

        /// <summary>
        /// An explicit mode always wins; only Auto is resolved, and each namespace is resolved once
        /// and cached. The cache is a plain Dictionary with no lock, keyed by namespace and
        /// fieldPrefix.
        /// </summary>
        public static DebugMode GetSetting(string ns, DebugMode mode = DebugMode.Auto, string fieldPrefix = null)
        {
            if (mode == DebugMode.Auto)
            {
                DebugSettingReader debugSettingReader;
                var key = ns + "|" + fieldPrefix;
                if (!NsCache.ContainsKey(key))
                {
                    debugSettingReader = NsCache[key] = new DebugSettingReader(ns, fieldPrefix);
                }
                else
                {
                    debugSettingReader = NsCache[key];
                }

                mode = debugSettingReader.DebugMode;
            }
            return mode;
        }

        /// <summary>
        /// Uses the namespace of the method's declaring type, so every method of one type resolves
        /// to the same mode.
        /// </summary>
        public static DebugMode GetSetting(MethodBase method, DebugMode mode = DebugMode.Auto, string fieldPrefix = null)
        {
            if (mode == DebugMode.Auto)
            {
                return GetSetting(method.DeclaringType.Namespace, mode, fieldPrefix);
            }
            return mode;
        }

        private static Type FindType(string ns)
        {
            var name = ns + ".NDebugSettings";
            var list =
                AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false, true)).Where(t => t != null).ToList();
            // The type lookup ignores case, and of the matches the first one that implements
            // INDebugSettings is used, in the order the assemblies are listed.
            return list.FirstOrDefault(t => typeof(INDebugSettings).IsAssignableFrom(t));
        }

        private DebugMode FindSetting(string ns, string name)
        {
            var mode = DebugMode.Auto;

            var type = FindType(ns);
            if (type != null)
            {
                // Lookup order with no name is prefix+"DebugMode", then "DebugMode"; with a name
                // it is prefix+name, prefix+"DebugMode", name, then "DebugMode"; the first
                // non-Auto value wins.
                if (string.IsNullOrEmpty(name))
                {
                    if (string.IsNullOrEmpty(FieldPrefix) == false && mode == DebugMode.Auto)
                    {
                        mode = GetMode(type, FieldPrefix + "DebugMode");
                    }

                    if (mode == DebugMode.Auto)
                    {
                        mode = GetMode(type, "DebugMode");
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(FieldPrefix) == false)
                    {
                        if (mode == DebugMode.Auto)
                        {
                            mode = GetMode(type, FieldPrefix + name);
                        }

                        if (mode == DebugMode.Auto)
                        {
                            mode = GetMode(type, FieldPrefix + "DebugMode");
                        }
                    }

                    if (mode == DebugMode.Auto)
                    {
                        mode = GetMode(type, name);
                    }

                    if (mode == DebugMode.Auto)
                    {
                        mode = GetMode(type, "DebugMode");
                    }
                }
            }
            return mode;
        }

        private DebugMode GetMode(Type type, string name)
        {
            var mode = DebugMode.Auto;
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            // Only a static field, public or not, whose type is exactly DebugMode counts; a
            // missing field or one of another type gives Auto, so the search goes on.
            if (field != null && field.FieldType == typeof(DebugMode))
            {
                mode = (DebugMode)field.GetValue(null);
            }
            return mode;
        }
    }
}
