using System;
using System.Collections.Generic;
using System.Linq;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Binds command line words to the [CommandLineOption] properties of an object. An option is
    /// written -name, --name or /name (name or alias, any case); its value is the next word or follows
    /// ':' or '=' (-keysize:2048); a bool option is set by its presence. The other words fill the
    /// IsRemainOption options that were not given by name, in RemainIndex order.
    /// </summary>
    public class CommandLineParser
    {
        private readonly List<CommandLineOptionBinding> _bindings;
        private readonly object _options;

        #region Constructors

        public CommandLineParser(object options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            _options = options;
            _bindings = CommandLineOptionBinding.Find(options.GetType());
        }

        #endregion

        #region Methods

        /// <summary>
        /// Strict: the words must fit this object exactly, so an unknown option, a word that no remain
        /// option takes or a missing required option throws. Not strict: only the options this object
        /// knows are picked up and everything else is skipped, so a part of a larger command line can
        /// be read (the global -v, -vv, -d before the command is known). A known option with a missing
        /// or bad value throws in both modes.
        /// </summary>
        public void Parse(string[] args, bool strict)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            var given = new HashSet<CommandLineOptionBinding>();
            var words = new List<string>();

            for (int i = 0; i < args.Length; i++)
            {
                string name, value;
                if (!SplitOption(args[i], out name, out value))
                {
                    words.Add(args[i]);
                    continue;
                }

                var binding = _bindings.FirstOrDefault(b => b.Matches(name));
                if (binding == null)
                {
                    // A /word that names no option is a word, e.g. the path /tmp/data.zip.
                    if (args[i][0] == '/') words.Add(args[i]);
                    else if (strict) throw new CommandLineException($"Unknown option '{args[i]}'.");
                    continue;
                }

                if (value == null)
                {
                    if (binding.IsFlag) value = "true";
                    else if (i + 1 < args.Length) value = args[++i];
                    else throw new CommandLineException($"Missing value for option '-{binding.Name}'.");
                }
                binding.SetValue(_options, value);
                given.Add(binding);
            }

            var remain = _bindings
                .Where(b => b.Attribute.IsRemainOption && !given.Contains(b))
                .OrderBy(b => b.Attribute.RemainIndex)
                .ToList();
            int count = Math.Min(words.Count, remain.Count);
            for (int i = 0; i < count; i++)
            {
                remain[i].SetValue(_options, words[i]);
                given.Add(remain[i]);
            }

            if (!strict) return;
            if (words.Count > count) throw new CommandLineException($"Unexpected argument '{words[count]}'.");
            var missing = _bindings.FirstOrDefault(b => b.IsRequired && !given.Contains(b));
            if (missing != null) throw new CommandLineException($"Missing required option '-{missing.Name}'.");
        }

        /// <summary>
        /// Splits "-name", "--name", "/name", with an optional ":value" or "=value", into its parts.
        /// "-", "-5" and words not starting with '-' or '/' are no options.
        /// </summary>
        private static bool SplitOption(string arg, out string name, out string value)
        {
            name = value = null;
            if (arg.Length < 2 || (arg[0] != '-' && arg[0] != '/')) return false;

            var body = arg.StartsWith("--") ? arg.Substring(2) : arg.Substring(1);
            if (body.Length == 0 || char.IsDigit(body[0])) return false;

            int separator = body.IndexOfAny(new[] { ':', '=' });
            name = separator < 0 ? body : body.Substring(0, separator);
            value = separator < 0 ? null : body.Substring(separator + 1);
            return name.Length > 0;
        }

        #endregion
    }
}
