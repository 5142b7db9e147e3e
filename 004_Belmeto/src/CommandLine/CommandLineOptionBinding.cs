using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// One [CommandLineOption] property of an options type, with its names and value conversion.
    /// </summary>
    internal class CommandLineOptionBinding
    {
        private static readonly char[] AliasSeparators = { ',', ';', '|', ' ' };

        #region Constructors

        private CommandLineOptionBinding(PropertyInfo property, CommandLineOptionAttribute attribute)
        {
            Property = property;
            Attribute = attribute;
            Name = attribute.Name ?? property.Name;
            Names = new[] { Name }
                .Concat((attribute.Aliases ?? "").Split(AliasSeparators, StringSplitOptions.RemoveEmptyEntries))
                .ToArray();
        }

        #endregion

        #region Public Properties

        public CommandLineOptionAttribute Attribute { get; private set; }

        /// <summary>
        /// The longest of the names, the most telling placeholder for a remain word.
        /// </summary>
        public string LongName
        {
            get { return Names.OrderByDescending(n => n.Length).First(); }
        }

        public string Name { get; private set; }

        public string[] Names { get; private set; }

        public PropertyInfo Property { get; private set; }

        /// <summary>
        /// A bool option is set by its presence and takes no value word.
        /// </summary>
        public bool IsFlag
        {
            get { return ValueType == typeof(bool); }
        }

        public bool IsRequired
        {
            get { return Attribute.MinOccurs > 0; }
        }

        public Type ValueType
        {
            get { return Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The options of a type and of its bases, public or not, the type's own first.
        /// </summary>
        public static List<CommandLineOptionBinding> Find(Type type)
        {
            var result = new List<CommandLineOptionBinding>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var property in t.GetProperties(flags))
                {
                    var attribute = property.GetCustomAttribute<CommandLineOptionAttribute>(true);
                    // An overridden property shows on each level: the most derived one counts.
                    if (attribute != null && result.All(b => b.Property.Name != property.Name))
                    {
                        result.Add(new CommandLineOptionBinding(property, attribute));
                    }
                }
            }
            return result;
        }

        public bool Matches(string name)
        {
            return Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Converts the text to the property's type: string as is, enum by name ignoring case, the
        /// rest (bool, int, ...) through its TypeConverter with the invariant culture.
        /// </summary>
        public void SetValue(object target, string text)
        {
            object value;
            try
            {
                if (ValueType == typeof(string))
                {
                    value = text;
                }
                else if (ValueType.IsEnum)
                {
                    var name = Enum.GetNames(ValueType).FirstOrDefault(n => string.Equals(n, text, StringComparison.OrdinalIgnoreCase));
                    if (name == null) throw new FormatException();
                    value = Enum.Parse(ValueType, name);
                }
                else
                {
                    value = TypeDescriptor.GetConverter(ValueType).ConvertFromInvariantString(text);
                }
            }
            catch (Exception ex)
            {
                var expected = ValueType.IsEnum ? string.Join("|", Enum.GetNames(ValueType)) : ValueType.Name;
                throw new CommandLineException($"Invalid value '{text}' for option '-{Name}', expected {expected}.", ex);
            }
            Property.SetValue(target, value);
        }

        public override string ToString()
        {
            return string.Join(", ", Names.Select(n => "-" + n));
        }

        #endregion
    }
}
