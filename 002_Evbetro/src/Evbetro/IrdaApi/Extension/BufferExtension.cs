/*
 * Reads fixed-width integer and boolean values from a byte sequence at a given offset. Single-byte
 * types use ElementAt, while wider types copy the sequence to an array and call BitConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.IrdaApi.Extension
{
    public static class BufferExtension
    {
        /// <summary>
        /// Reads from offset 0.
        /// </summary>
        public static T LEndTo<T>(this IEnumerable<byte> buffer)
        {
            return LEndTo<T>(buffer, 0);
        }

        /// <summary>
        /// Picks the conversion by testing T against each supported type in turn;
        /// Convert.ChangeType boxes the concrete result so it can be cast to T.
        /// </summary>
        public static T LEndTo<T>(this IEnumerable<byte> buffer, int startByte)
        {
            if (typeof(T) == typeof(sbyte))
                return (T)Convert.ChangeType(LittleEndToSByte(buffer, startByte), typeof(T));

            if (typeof(T) == typeof(byte))
                return (T)Convert.ChangeType(LittleEndToByte(buffer, startByte), typeof(T));

            // Needs two bytes from startByte onward, otherwise BitConverter throws; for example,
            // offset 9 in a 10-byte buffer fails.
            if (typeof(T) == typeof(ushort))
                return (T)Convert.ChangeType(BitConverter.ToUInt16(buffer.ToArray(), startByte), typeof(T));

            if (typeof(T) == typeof(short))
                return (T)Convert.ChangeType(BitConverter.ToInt16(buffer.ToArray(), startByte), typeof(T));

            if (typeof(T) == typeof(uint))
                return (T)Convert.ChangeType(BitConverter.ToUInt32(buffer.ToArray(), startByte), typeof(T));

            if (typeof(T) == typeof(int))
                return (T)Convert.ChangeType(BitConverter.ToInt32(buffer.ToArray(), startByte), typeof(T));

            if (typeof(T) == typeof(ulong))
                return (T)Convert.ChangeType(BitConverter.ToUInt64(buffer.ToArray(), startByte), typeof(T));

            if (typeof(T) == typeof(long))
                return (T)Convert.ChangeType(BitConverter.ToInt64(buffer.ToArray(), startByte), typeof(T));

            // Uses a single byte, where any non-zero value reads as true.
            if (typeof(T) == typeof(bool))
                return (T)Convert.ChangeType(BitConverter.ToBoolean(buffer.ToArray(), startByte), typeof(T));

            // Any other T, such as float or char, is rejected here.
            throw new ArgumentException();
        }

        private static sbyte LittleEndToSByte(IEnumerable<byte> buffer, int startByte)
        {
            // ElementAt throws when startByte is past the end; the cast keeps the bit pattern, so
            // 0xFF becomes -1.
            return (sbyte)buffer.ElementAt(startByte);
        }

        private static byte LittleEndToByte(IEnumerable<byte> buffer, int startByte)
        {
            return buffer.ElementAt(startByte);
        }

    }
}
