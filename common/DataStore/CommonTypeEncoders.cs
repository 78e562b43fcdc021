/*
 * Converts simple values to and from culture-invariant text, so text written on one machine parses
 * to the same value on another. Decoders come from a fixed type table, and that table alone
 * decides HasEncoder. Encoders are built on each call and accept any type: float, double and
 * DateTime get a round-trip format, and everything else gets the type's default text. Callers
 * check HasEncoder before asking for a decoder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Pro.Common.DataStore
{
    /// <summary>
    /// Text encoders and decoders for simple types, culture-invariant so that values read back as
    /// written. A null value encodes as null.
    /// </summary>
    public static class CommonTypeEncoders
    {
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Keyed by exact type, so an enum or nullable type is not found here. Each entry throws
        /// its parser's FormatException or OverflowException on bad text.
        /// </summary>
        private static readonly Dictionary<Type, Func<string, object>> Decoders = new Dictionary<Type, Func<string, object>>
        {
            { typeof(string), s => s },
            { typeof(bool), s => bool.Parse(s) },
            { typeof(char), s => char.Parse(s) },
            { typeof(byte), s => byte.Parse(s, Culture) },
            { typeof(sbyte), s => sbyte.Parse(s, Culture) },
            { typeof(short), s => short.Parse(s, Culture) },
            { typeof(ushort), s => ushort.Parse(s, Culture) },
            { typeof(int), s => int.Parse(s, Culture) },
            { typeof(uint), s => uint.Parse(s, Culture) },
            { typeof(long), s => long.Parse(s, Culture) },
            { typeof(ulong), s => ulong.Parse(s, Culture) },
            { typeof(float), s => float.Parse(s, Culture) },
            { typeof(double), s => double.Parse(s, Culture) },
            { typeof(decimal), s => decimal.Parse(s, Culture) },
            { typeof(DateTime), s => DateTime.Parse(s, Culture, DateTimeStyles.RoundtripKind) },
            { typeof(TimeSpan), s => TimeSpan.Parse(s, Culture) },
            { typeof(Guid), s => Guid.Parse(s) },
        };

        public static bool HasEncoder(Type type)
        {
            return Decoders.ContainsKey(type);
        }

        public static Func<object, string> GetEncoder(Type type)
        {
            // Round-trip formats, so that floating point numbers and dates keep every digit.
            string format = type == typeof(float) || type == typeof(double) ? "R" : type == typeof(DateTime) ? "O" : null;
            // Types that are not IFormattable, such as bool, char and string, fall back to
            // ToString. For bool that gives "True", which bool.Parse accepts. A null format gives
            // the type's default, such as "D" for a Guid.
            return value => value == null ? null : value is IFormattable formattable ? formattable.ToString(format, Culture) : value.ToString();
        }

        public static Func<string, object> GetDecoder(Type type)
        {
            // Throws KeyNotFoundException for any type that HasEncoder rejects.
            return Decoders[type];
        }
    }
}
