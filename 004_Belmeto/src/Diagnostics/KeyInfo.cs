/*
 * Describes a console key with its Shift, Alt and Control flags and keeps a matching
 * ConsoleKeyInfo, so it can be compared with keys read from the console and shown as text such as
 * "Shift+Control+F5".
 */
using System;
using System.Text;

namespace Belmeto.Diagnostics
{
    public class KeyInfo
    {
        public KeyInfo(ConsoleKey key, bool shift, bool alt, bool control)
        {
            Key = key;
            Shift = shift;
            Alt = alt;
            Control = control;

            // The character is '\0' because Equals and ToString look only at the key and its
            // modifiers.
            ConsoleKeyInfo = new ConsoleKeyInfo('\0', key, shift, alt, control);
        }

        public KeyInfo(ConsoleKey key, bool control)
            : this(key, false, false, control)
        {
        }

        public KeyInfo(ConsoleKey key, ConsoleModifiers modifiers)
            : this(key, modifiers.HasFlag(ConsoleModifiers.Shift), modifiers.HasFlag(ConsoleModifiers.Alt), modifiers.HasFlag(ConsoleModifiers.Control))
        {
        }

        public KeyInfo(ConsoleKey key)
            : this(key, false, false, false)
        {
        }

        /// <summary>
        /// Alt modifier flag, exposed as a read-only property.
        /// </summary>
        public bool Alt { get; }

        /// <summary>
        /// Settable, and Equals and ToString read this value rather than Key and the flags, so
        /// replacing it changes how the instance compares and prints.
        /// </summary>
        public ConsoleKeyInfo ConsoleKeyInfo { get; set; }

        /// <summary>
        /// Control modifier flag, exposed as a read-only property.
        /// </summary>
        public bool Control { get; }

        /// <summary>
        /// Key property, representing the actual Console Key, exposed as a read-only property.
        /// </summary>
        public ConsoleKey Key { get; }

        public bool Shift { get; }

        /// <summary>
        /// The character is ignored: a key A read with Control held matches new
        /// KeyInfo(ConsoleKey.A, true), whatever KeyChar it carries.
        /// </summary>
        public bool Equals(ConsoleKeyInfo keyInfo)
        {
            return keyInfo.Key == ConsoleKeyInfo.Key && keyInfo.Modifiers == ConsoleKeyInfo.Modifiers;
        }

        /// <summary>
        /// keyInfo must not be null, since its ConsoleKeyInfo is read directly.
        /// </summary>
        public bool Equals(KeyInfo keyInfo)
        {
            return Equals(keyInfo.ConsoleKeyInfo);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // Modifiers always print in the order Shift, Alt, Control, whatever order they were
            // given in.
            if (ConsoleKeyInfo.Modifiers.HasFlag(ConsoleModifiers.Shift))
            {
                sb.Append("Shift+");
            }
            if (ConsoleKeyInfo.Modifiers.HasFlag(ConsoleModifiers.Alt))
            {
                sb.Append("Alt+");
            }
            if (ConsoleKeyInfo.Modifiers.HasFlag(ConsoleModifiers.Control))
            {
                sb.Append("Control+");
            }

            sb.Append(ConsoleKeyInfo.Key.ToString());

            return sb.ToString();
        }
    }
}
