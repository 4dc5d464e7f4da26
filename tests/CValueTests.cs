/*
 * Unit checks of the static helpers CEndian, CEnum, CMath and CTime, using worked values and edge
 * cases; the tests share no state.
 */
using System;
using Xunit;

namespace SystemCore.Tests
{
    public class CValueTests
    {
        private enum Color { Red, Green, Blue }

        [Fact]
        public void EndianRoundTrips()
        {
            // Big endian puts the most significant byte first, and little endian puts it last.
            Assert.Equal(new byte[] { 0x12, 0x34 }, CEndian.FromUInt16ToBigEndian(0x1234));
            Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, CEndian.FromUInt32ToLittleEndian(0x12345678));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, CEndian.FromUInt64ToBigEndian(0x0102030405060708));
            Assert.Equal(new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 }, CEndian.FromUInt64ToLittleEndian(0x0102030405060708));
            Assert.Equal(new byte[] { 0x34, 0x12 }, CEndian.FromUInt16ToLittleEndian(0x1234));
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, CEndian.FromUInt32ToBigEndian(0x12345678));

            byte[] buffer = { 0, 0xFF, 0, 0, 1, 0x80, 0, 0, 0, 0, 0, 0, 0 };
            // From index 1, big endian reads FF 00 00 01, which gives 0xFF000001.
            Assert.Equal(0xFF000001u, CEndian.FromBigEndianToUInt32(buffer, 1));
            // From index 3, little endian reads 00 01, which gives 0x0100.
            Assert.Equal(0x0100u, CEndian.FromLittleEndianToUInt16(buffer, 3));
            Assert.Equal(0xFF00u, CEndian.FromBigEndianToUInt16(buffer, 1));
            // Little endian from index 1 gives 0x010000FF; the mask keeps only the top byte 0x01.
            Assert.Equal(0x01000000u, CEndian.FromLittleEndianToUInt32(buffer, 1) & 0xFF000000u);
            // From index 5 there are exactly 8 bytes, 0x80 then seven zeros.
            Assert.Equal(0x8000000000000000ul, CEndian.FromBigEndianToUInt64(buffer, 5));
            Assert.Equal(0x80ul, CEndian.FromLittleEndianToUInt64(buffer, 5));
        }

        [Fact]
        public void EndianRefusesShortOrNullBuffers()
        {
            LogCapture.Take();
            // Three bytes are too few for a 32-bit read, and offset 1 leaves 7 of 8 bytes, so both
            // reads yield 0 and log an error.
            Assert.Equal(0u, CEndian.FromBigEndianToUInt32(new byte[3]));
            Assert.Equal(0ul, CEndian.FromLittleEndianToUInt64(new byte[8], 1));
            // Writes report false for a null buffer, or when 4 bytes do not fit after offset 1.
            Assert.False(CEndian.FromUInt16ToBigEndian(1, null));
            Assert.False(CEndian.FromUInt32ToLittleEndian(1, new byte[4], 1));
            Assert.True(LogCapture.TookError());
        }

        [Fact]
        public void EnumCountAndParse()
        {
            Assert.Equal(3, CEnum.GetEnumCount<Color>());
            // A type that is not an enum yields -1.
            Assert.Equal(-1, CEnum.GetEnumCount<int>());
            Assert.Equal(Color.Blue, CEnum.GetEnumValue("blue", Color.Red));
            // With false as the third argument, "blue" no longer matches Blue and the default
            // comes back.
            Assert.Equal(Color.Green, CEnum.GetEnumValue("blue", Color.Green, false));
            Assert.Equal(Color.Green, CEnum.GetEnumValue(null, Color.Green));
        }

        [Fact]
        public void MathSwapsOrdersAndClamps()
        {
            int a = 5, b = -3;
            CMath.Switch(ref a, ref b);
            Assert.Equal((-3, 5), (a, b));
            double x = 1.5, y = 2.5;
            CMath.Switch(ref x, ref y);
            Assert.Equal((2.5, 1.5), (x, y));
            sbyte min = 10, max = -10;
            // CheckMinMax swaps the pair when min is greater than max.
            CMath.CheckMinMax(ref min, ref max);
            Assert.Equal((-10, 10), ((int)min, (int)max));

            // Per the asserts, MinMax(1, 0, 10) gives 1, MinMax(1, 5, 10) gives 5, and the
            // reversed bounds (10, 50, 1) give 10.
            Assert.Equal(10, CMath.MinMax(10, 50, 1));
            Assert.Equal(1u, CMath.MinMax(1u, 0u, 10u));
            Assert.Equal(5L, CMath.MinMax(1L, 5L, 10L));
            Assert.Equal(2.5m, CMath.MinMax(2.5m, 1m, 3m));
            // NaN passes through instead of being clamped.
            Assert.True(double.IsNaN(CMath.MinMax(0.0, double.NaN, 1.0)));
        }

        [Fact]
        public void TimeStampRoundTrips()
        {
            // 86400 seconds is one day after the Unix epoch, in UTC.
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), CTime.GetDateTime(86400));
            int now = CTime.GetNowTimeStamp();
            // GetNowTimeStamp counts whole seconds since the epoch, so it trails UtcNow by at most
            // about 2 seconds.
            Assert.InRange((DateTime.UtcNow - CTime.GetDateTime(now)).TotalSeconds, 0, 2);
            // A negative timestamp still comes back with UTC kind.
            Assert.Equal(DateTimeKind.Utc, CTime.GetDateTime(-1).Kind);
        }
    }
}
