/*
 * Writes a regex, a match with its groups and captures, or a dictionary to a logger at Debug
 * level, one entry per item. For a match, level sets the depth: 3 adds groups and their captures,
 * 2 adds groups only, and 1 gives the match line alone. A negative level behaves as its positive
 * value but skips the regex line. Group names appear only when the regex is passed in.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using log4net;
using Belmeto.Collections;

namespace Belmeto.Log4Net
{
    public static class LogDumpExtensions
    {
        public static void Dump(this ILog log, Regex rx)
        {
            // Output looks like "Regex: »a+b« - IgnoreCase".
            log.Debug($"{"Regex"}: »{rx}« - {rx.Options}");
        }

        public static void Dump(this ILog log, Capture capture, string indent = "")
        {
            string captureInfo = $"Capture[{capture.Index},{capture.Length}]";
            // The position tag is padded to 16 characters so that short and long tags line up.
            log.Debug($"{indent}{captureInfo,-16}: »{capture.Value}«");
        }

        public static void Dump(this ILog log, Regex rx, Match match, int level = 3)
        {
            if ((rx != null) && (level > 0))
            {
                Dump(log, rx);
            }
            if (level < 0)
            {
                level = -level;
            }
            string matchSuccess = match.Success ? "SUCCESS" : "failed ";
            log.Debug($"Match[{match.Index},{match.Length}]: {matchSuccess}, Groups:{match.Groups.Count}, Captures:{match.Captures.Count}, Length: {match.Length}");
            if (level > 1)
            {
                for (int i = 0; i < match.Groups.Count; ++i)
                {
                    // The group number is -1 when no regex is known, so the group prints without a
                    // name.
                    Dump(log, rx, match.Groups[i], (rx == null) ? -1 : i, "  ", level - 1);
                }
            }
        }

        public static void Dump(this ILog log, Match match, int level = 3)
        {
            Dump(log, null, match, level);
        }

        /// <summary>
        /// Without a regex, no group name can be looked up.
        /// </summary>
        public static void Dump(this ILog log, Group grp, int groupNumber = -1, string indent = "", int level = 2)
        {
            Dump(log, null, grp, groupNumber, indent, level);
        }

        public static void Dump(this ILog log, Regex rx, Group grp, int groupNumber, string indent = "", int level = 2)
        {
            // GroupNameFromNumber returns the name, or the number as text for an unnamed group, so
            // group 1 shows as "1".
            string groupName = (groupNumber < 0) ? null : rx?.GroupNameFromNumber(groupNumber);
            if (groupName != null)
            {
                groupName = $"\"{groupName}\"";
                // Quoted, then padded to 12 characters and followed by a colon, so names line up
                // across groups.
                groupName = $" {groupName,-12} :";
            }
            string grpInfo = $"Group[{grp.Index},{grp.Length}]";
            string grpSuccess = grp.Success ? "SUCCESS" : "failed ";
            log.Debug($"{indent}{grpInfo,-14}:{groupName} {grpSuccess}, Captures:{grp.Captures.Count}, Length: {grp.Length,3}, Value: »{grp.Value}«");
            if (level > 1)
            {
                foreach (Capture capture in grp.Captures)
                {
                    Dump(log, capture, indent + "  ");
                }
            }
        }

        public static void Dump<TKey, TValue>(this ILog log, Dictionary<TKey, TValue> dic)
        {
            if (dic == null)
            {
                // A null dictionary is logged as one line ending in NULL instead of throwing.
                log.Debug($"Dictionary<{typeof(TKey).Name},{typeof(TValue).Name}> NULL");
                return;
            }
            log.Debug($"Dictionary<{typeof(TKey).Name},{typeof(TValue).Name}> Count:{dic.Count}");
            // Writes one indented "key=value" line per entry, using each key's and value's
            // ToString.
            dic.ForEach((key, value) =>
            {
                log.Debug($"  {key}={value}");
            });
        }
    }
}
