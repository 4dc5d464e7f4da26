/*
 * Converts unsigned 16, 32 and 64-bit integers to and from byte arrays, in big-endian or
 * little-endian order, starting at a given offset. If the buffer is null or has fewer bytes after
 * index than the type's size, readers log and return 0 and writers log and return false. The
 * overloads without a buffer allocate an array of the exact size and call the matching writer at
 * offset 0. Every byte is placed by explicit shifts, so the results do not depend on the machine's
 * own byte order.
 */
using System;

namespace SystemCore
{
    public static class CEndian
    {
        /// Byte order big-endian from / to other type ///

        /// From bigEndian buffer to type
        public static UInt16 FromBigEndianToUInt16(byte[] buffer, int index = 0)
        {
            // At least two bytes must follow index; because 0 is also a valid decoded value, the
            // error log is what tells a failed read apart.
            if (buffer == null || (buffer.Length - index) < sizeof(UInt16))
            {
                CLog.Error("Invalid buffer={0}({1}) or index={2} for FromBigEndianToUInt16().", buffer, buffer == null ? -1 : buffer.Length, index);
                return 0;
            }

            // The most significant byte comes first: {0x12, 0x34} gives (0x12 << 8) | 0x34 =
            // 0x1234. The shift happens on int after promotion, and the cast narrows the result
            // back.
            return ((UInt16)(
                (buffer[index] << 8) |
                 buffer[index + 1]
                ));
        }
        public static UInt32 FromBigEndianToUInt32(byte[] buffer, int index = 0)
        {
            if (buffer == null || (buffer.Length - index) < sizeof(UInt32))
            {
                CLog.Error("Invalid buffer={0}({1}) or index={2} for FromBigEndianToUInt32().", buffer, buffer == null ? -1 : buffer.Length, index);
                return 0;
            }

            // Example: {0x12, 0x34, 0x56, 0x78} gives 0x12345678. For a first byte of 0x80 or
            // more, the int shift sets the sign bit, and the cast to UInt32 keeps the same bit
            // pattern.
            return ((UInt32)(
                (buffer[index] << 24) |
                (buffer[index + 1] << 16) |
                (buffer[index + 2] << 8) |
                 buffer[index + 3]
                ));
        }
        public static UInt64 FromBigEndianToUInt64(byte[] buffer, int index = 0)
        {
            if (buffer == null || (buffer.Length - index) < sizeof(UInt64))
            {
                CLog.Error("Invalid buffer={0}({1}) or index={2} for FromBigEndianToUInt64().", buffer, buffer == null ? -1 : buffer.Length, index);
                return 0;
            }

            // Each byte is widened to UInt64 before it is shifted, because an int shift uses only
            // the low five bits of the count; on an int, byte << 56 would shift by 24 instead.
            return ((UInt64)(
                ((UInt64)(buffer[index]) << 56) |
                ((UInt64)(buffer[index + 1]) << 48) |
                ((UInt64)(buffer[index + 2]) << 40) |
                ((UInt64)(buffer[index + 3]) << 32) |
                ((UInt64)(buffer[index + 4]) << 24) |
                ((UInt64)(buffer[index + 5]) << 16) |
                ((UInt64)(buffer[index + 6]) << 8) |
                  (UInt64)(buffer[index + 7])
                ));
        }

        /// From type to bigEndian buffer
        public static bool FromUInt16ToBigEndian(UInt16 value, byte[] buffer, int index = 0)
        {
            if (buffer == null || (buffer.Length - index) < sizeof(UInt16))
            {
                CLog.Error("Invalid buffer={0}({1}) or index={2} for FromUInt16ToBigEndian().", buffer, buffer == null ? -1 : buffer.Length, index);
                return false;
            }

            // The high byte goes first: 0x1234 writes 0x12 at index and 0x34 at index + 1, and
            // each byte cast drops the bits above the low eight.
            buffer[index] = (byte)(value >> 8);
            buffer[index + 1] = (byte)value;

            return true;
        }
        public static byte[] FromUInt16ToBigEndian(UInt16 value)
        {
            byte[] bytes = new byte[sizeof(UInt16)];
            // The new array always has exactly the right length, so the writer succeeds and the
            // array is returned; the null branch applies only if that writer fails.
            return FromUInt16ToBigEndian(value, bytes, 0) ? bytes : null;
        }
        public static bool FromUInt32ToBigEndian(UInt32 value, byte[] buffer, int index = 0)
        {
            if (buffer == null || (buffer.Length - index) < sizeof(UInt32))
            {
                CLog.Error("Invalid buffer={0}({1}) or index={2} for FromUInt32ToBigEndian().", buffer, buffer == null ? -1 : buffer.Length, index);
                return false;
            }

            // Example: 0x12345678 writes 12 34 56 78 from index onward.
            buffer[index] = (byte)(value >> 24);
            buffer[index + 1] = (byte)(value >> 16);
            buffer[index + 2] = (byte)(value >> 8);
            buffer[index + 3] = (byte)value;

            return true;
        }
        public static byte[] FromUInt32ToBigEndian(UInt32 value)
        {
            byte[] bytes = new byte[sizeof(UInt32)];
            return FromUInt32ToBigEndian(value, bytes, 0) ? bytes : null;
        }
        public static bool FromUInt64ToBigEndian(UInt64 value, byte[] buffer, int index = 0)
        {
            if (buffer == null || (buffer.Length - index) < sizeof(UInt64))
            {
                CLog.Error("Invalid buffer={0}({1}) or index={2} for FromUInt64ToBigEndian().", buffer, buffer == null ? -1 : buffer.Length, index);
                return false;
            }

            // Each shift brings the next lower byte into the low eight bits, so 0x0102030405060708
            // writes 01 through 08 in order.
            buffer[index] = (byte)(value >> 56);
            buffer[index + 1] = (byte)(value >> 48);
            buffer[index + 2] = (byte)(value >> 40);
            buffer[index + 3] = (byte)(value >> 32);
            buffer[index + 4] = (byte)(value >> 24);
            buffer[index + 5] = (byte)(value >> 16);
            buffer[index + 6] = (byte)(value >> 8);
            buffer[index + 7] = (byte)value;

            return true;
        }
        public static byte[] FromUInt64ToBigEndian(UInt64 value)
        {
            byte[] bytes = new byte[sizeof(UInt64)];
            return FromUInt64ToBigEndian(value, bytes, 0) ? bytes : null;
        }

        /// Byte order little-endian from / to other type ///

        /// From littleEndian buffer to type
        public static UInt16 FromLittleEndianToUInt16(byte[] buffer, int index = 0)
        {
            if (buffer == null || (buffer.Length - index) < sizeof(UInt16))
            {
                CLog.Error("Invalid buffer={0}({1}) or index={2} for FromLittleEndianToUInt16().", buffer, buffer == null ? -1 : buffer.Length, index);
                return 0;
            }

            // The least significant byte comes first: {0x34, 0x12} gives (0x12 << 8) | 0x34 =
            // 0x1234.
            return ((UInt16)(
                (buffer[index + 1] << 8) |
                 buffer[index]
                ));
        }
        public static UInt32 FromLittleEndianToUInt32(byte[] buffer, int index = 0)
        {
            if (buffer == null || (buffer.Length - index) < sizeof(UInt32))
            {
                CLog.Error("Invalid buffer={0}({1}) or index={2} for FromLittleEndianToUInt32().", buffer, buffer == null ? -1 : buffer.Length, index);
                return 0;
            }

            // Example: {0x78, 0x56, 0x34, 0x12} gives 0x12345678, which is the mirror of the
            // big-endian reader.
            return ((UInt32)(
                (buffer[index + 3] << 24) |
                (buffer[index + 2] << 16) |
                (buffer[index + 1] << 8) |
                 buffer[index]
                ));
        }
        public static UInt64 FromLittleEndianToUInt64(byte[] buffer, int index = 0)
        {
            if (buffer == null || (buffer.Length - index) < sizeof(UInt64))
            {
                CLog.Error("Invalid buffer={0}({1}) or index={2} for FromLittleEndianToUInt64().", buffer, buffer == null ? -1 : buffer.Length, index);
                return 0;
            }

            // Each byte is widened to UInt64 before shifting, for the same five-bit shift-count
            // reason as the big-endian reader.
            return ((UInt64)(
                ((UInt64)(buffer[index + 7]) << 56) |
                ((UInt64)(buffer[index + 6]) << 48) |
                ((UInt64)(buffer[index + 5]) << 40) |
                ((UInt64)(buffer[index + 4]) << 32) |
                ((UInt64)(buffer[index + 3]) << 24) |
                ((UInt64)(buffer[index + 2]) << 16) |
                ((UInt64)(buffer[index + 1]) << 8) |
                  (UInt64)(buffer[index])
                ));
        }

        /// From type to littleEndian buffer
        public static bool FromUInt16ToLittleEndian(UInt16 value, byte[] buffer, int index = 0)
        {
            if (buffer == null || (buffer.Length - index) < sizeof(UInt16))
            {
                CLog.Error("Invalid buffer={0}({1}) or index={2} for FromUInt16ToLittleEndian().", buffer, buffer == null ? -1 : buffer.Length, index);
                return false;
            }

            // 0x1234 writes 0x34 at index and 0x12 at index + 1; the statements are ordered from
            // high byte to low, but each one writes a distinct position.
            buffer[index + 1] = (byte)(value >> 8);
            buffer[index] = (byte)value;

            return true;
        }
        public static byte[] FromUInt16ToLittleEndian(UInt16 value)
        {
            byte[] bytes = new byte[sizeof(UInt16)];
            return FromUInt16ToLittleEndian(value, bytes, 0) ? bytes : null;
        }
        public static bool FromUInt32ToLittleEndian(UInt32 value, byte[] buffer, int index = 0)
        {
            if (buffer == null || (buffer.Length - index) < sizeof(UInt32))
            {
                CLog.Error("Invalid buffer={0}({1}) or index={2} for FromUInt32ToLittleEndian().", buffer, buffer == null ? -1 : buffer.Length, index);
                return false;
            }

            // Example: 0x12345678 writes 78 56 34 12 from index onward.
            buffer[index + 3] = (byte)(value >> 24);
            buffer[index + 2] = (byte)(value >> 16);
            buffer[index + 1] = (byte)(value >> 8);
            buffer[index] = (byte)value;

            return true;
        }
        public static byte[] FromUInt32ToLittleEndian(UInt32 value)
        {
            byte[] bytes = new byte[sizeof(UInt32)];
            return FromUInt32ToLittleEndian(value, bytes, 0) ? bytes : null;
        }
        public static bool FromUInt64ToLittleEndian(UInt64 value, byte[] buffer, int index = 0)
        {
            if (buffer == null || (buffer.Length - index) < sizeof(UInt64))
            {
                CLog.Error("Invalid buffer={0}({1}) or index={2} for FromUInt64ToLittleEndian().", buffer, buffer == null ? -1 : buffer.Length, index);
                return false;
            }

            // The byte for shift 56 goes to the highest offset, index + 7, and the low byte goes
            // to index.
            buffer[index + 7] = (byte)(value >> 56);
            buffer[index + 6] = (byte)(value >> 48);
            buffer[index + 5] = (byte)(value >> 40);
            buffer[index + 4] = (byte)(value >> 32);
            buffer[index + 3] = (byte)(value >> 24);
            buffer[index + 2] = (byte)(value >> 16);
            buffer[index + 1] = (byte)(value >> 8);
            buffer[index] = (byte)value;

            return true;
        }
        public static byte[] FromUInt64ToLittleEndian(UInt64 value)
        {
            byte[] bytes = new byte[sizeof(UInt64)];
            // The array is sized by sizeof(UInt64), which is 8, so the bounds check in the writer
            // always passes.
            return FromUInt64ToLittleEndian(value, bytes, 0) ? bytes : null;
        }
    }
}
