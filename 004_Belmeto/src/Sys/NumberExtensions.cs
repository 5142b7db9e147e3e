using System;
using System.Linq;

namespace Belmeto.Sys {
    /// <summary>
    /// Bit-counting helpers for integers and enum values; every overload returns the number of set
    /// bits.
    /// </summary>
    public static class NumberExtensions {
        /// <summary>
        /// Parallel (SWAR) popcount over 32 bits: pairs, then nibbles, then bytes are summed in
        /// place.
        /// </summary>
        public static int BitCount(this uint num32) {
            uint count = num32;

            // unsigned int in C is almost certainly 32-bit
            count -= (count >> 1) & 0x55555555u;
            // After this step each 4-bit field holds the count of its own bits, at most 4, so no
            // field overflows.
            count = (count & 0x33333333u) + ((count >> 2) & 0x33333333u);

            // Multiplying by 0x01010101 adds all four byte counts into the top byte, and shifting
            // right by 24 extracts it. Example: 0xFF gives byte counts 8,0,0,0, so the result is
            // 8.
            return ((int) (((count + (count >> 4)) & 0x0F0F0F0Fu) * 0x01010101u)) >> 24;
        }

        /// <summary>
        /// Goes through Convert.ToUInt64, so a negative signed value throws OverflowException here
        /// instead of counting its two's-complement bits.
        /// </summary>
        public static int BitCount<T>(this T value) {
            return Convert.ToUInt64(value).BitCount();
        }

        /// <summary>
        /// The cast keeps the two's-complement bits, so -1 counts as 64.
        /// </summary>
        public static int BitCount(this long lValue) {
            return ((ulong) lValue).BitCount();
        }

        /// <summary>
        /// Each pass clears the lowest set bit, so the loop runs once per set bit. Example: 0b1011
        /// takes three passes.
        /// </summary>
        public static int BitCount(this ulong lValue) {
            int iCount = 0;
            while (lValue != 0) {
                lValue = lValue & (lValue - 1);
                iCount++;
            }

            return iCount;
        }

        /// <summary>
        /// Count the number of bits set in an enum value.
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static int BitCountEnum<T>(this T flags)
         where T : struct, IConvertible {
            // The struct and IConvertible constraint also admits plain numbers, so the enum check
            // has to happen at runtime.
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enumerated type");

            // get the value as a ulong
            var v = Convert.ToUInt64(flags);

            // call and return the other version
            return v.BitCount();
        }

        /// <summary>
        /// Count the number of bits in an enum value
        /// </summary>
        /// <param name="flags">enum value to evaluate</param>
        /// <param name="countExtraBits">set false to count only bits
        ///  that match declared flags</param>
        public static int BitCountEnum<T>(this T flags, bool countExtraBits)
         where T : struct, IConvertible {
            // The same runtime enum check as the single-argument overload.
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enumerated type");

            // get the value as a ulong
            var v = Convert.ToUInt64(flags);

            // if the extra bits count, simply count them
            if (countExtraBits)
                return v.BitCount();

            // get all the declared flags
            var fullList = Enum.GetValues(typeof(T)).Cast<T>().Select(e => Convert.ToUInt64(e)).ToArray();

            // if none declared, then return zero
            // to prevent exception when aggregating on empty list
            if (!fullList.Any())
                return 0;

            // get a value with all relevant flags set
            var mask = fullList.Aggregate((a, b) => a | b);

            // mask off all set bits that have a meaning
            return (v & mask).BitCount();
        }

        /// <summary>
        /// Returns the names of declared members that share at least one bit with val, joined by
        /// commas. A zero-valued member never matches, so a value of 0 gives an empty string.
        /// </summary>
        public static string ToFlags<T>(this T val)
         where T : struct, IConvertible {
            // The enum check must come first because the body unboxes both values as int.
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enumerated type");

            // Each member and val are unboxed as int, so any enum whose underlying type is not int
            // throws InvalidCastException. Names that do not match become empty strings, and the
            // filter then drops them.
            return string.Join(",",
                Enum.GetValues(typeof(T))
                .Cast<T>()
                .Select(enumEntry => ((int)(object)enumEntry & (int)(object)val) > 0 ? enumEntry.ToString() : string.Empty)
                .Where(f => !string.IsNullOrWhiteSpace(f)));
        }
    }
}
