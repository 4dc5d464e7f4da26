/*
 * Tests CMarshal, which moves structures and arrays between managed values and unmanaged memory
 * blocks. Each block from StructureToPtr, StructuresToPtr or AllocHGlobal is written and read back
 * with the library's own calls and with Marshal.Read*, then released with FreeHGlobal. The caller
 * owns every block it receives. Failing calls return IntPtr.Zero, false, 0 or a default value and
 * log an error, which the tests check after LogCapture.Take.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace SystemCore.Tests
{
    public class CMarshalTests
    {
        /// <summary>
        /// Pack = 1 removes padding: 4 + 2 + 8 = 14 bytes. So in an array block the second element
        /// starts at offset 14, which the offsets below rely on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Sample
        {
            public int Id;
            public short Flag;
            public double Value;
        }

        [Fact]
        public void StructuresGoToPointersAndBack()
        {
            Assert.Equal(14u, CMarshal.SizeOf<Sample>());
            Assert.Equal(14u, CMarshal.SizeOf(new Sample()));
            // A null Type gives a size of 0.
            Assert.Equal(0u, CMarshal.SizeOf((Type)null));

            var sample = new Sample { Id = 7, Flag = -2, Value = 1.25 };
            // This overload allocates a new block and copies sample into it; the test frees it
            // below.
            IntPtr one = CMarshal.StructureToPtr(sample);
            Assert.NotEqual(IntPtr.Zero, one);
            Assert.Equal(sample, CMarshal.PtrToStructure<Sample>(one));
            var changed = new Sample { Id = 9 };
            // The pointer overload overwrites the existing block in place instead of allocating.
            Assert.True(CMarshal.StructureToPtr(changed, one, true));
            var read = new Sample();
            Assert.True(CMarshal.PtrToStructure(one, ref read));
            Assert.Equal(9, read.Id);
            CMarshal.FreeHGlobal(one);

            var many = new[] { new Sample { Id = 1 }, new Sample { Id = 2, Value = 3.5 } };
            // Elements lie back to back: the second Id is at byte 14 and its Value at 14 + 4 + 2 =
            // 20, read here through PtrToStructure at block + 14.
            IntPtr block = CMarshal.StructuresToPtr(many);
            Assert.Equal(2, Marshal.ReadInt32(block, 14));
            Assert.Equal(3.5, CMarshal.PtrToStructure<Sample>(block + 14).Value);
            // With a target pointer the array refills the existing block rather than allocating a
            // new one.
            Assert.True(CMarshal.StructuresToPtr(new[] { new Sample { Id = 5 }, new Sample { Id = 6 } }, block));
            Assert.Equal(6, CMarshal.PtrToStructure<Sample>(block + 14).Id);
            CMarshal.FreeHGlobal(block);

            LogCapture.Take();
            // An empty array gives IntPtr.Zero rather than a block, as does a zero-size
            // allocation.
            Assert.Equal(IntPtr.Zero, CMarshal.StructuresToPtr(new Sample[0]));
            Assert.False(CMarshal.StructuresToPtr(many, IntPtr.Zero));
            Assert.False(CMarshal.StructureToPtr(sample, IntPtr.Zero));
            Assert.Equal(default(Sample), CMarshal.PtrToStructure<Sample>(IntPtr.Zero));
            Assert.Equal(IntPtr.Zero, CMarshal.AllocHGlobal(0u));
            Assert.Equal(IntPtr.Zero, CMarshal.AllocHGlobal<Sample>(0u));
            Assert.True(LogCapture.TookError());
            // Freeing IntPtr.Zero is accepted without an exception.
            CMarshal.FreeHGlobal(IntPtr.Zero);
        }

        [Fact]
        public void MemsetAndCopyWithLengthsAndStartIndexes()
        {
            // Two Samples need 28 bytes; the true argument gives zeroed memory, as the copy into
            // bytes shows.
            IntPtr block = CMarshal.AllocHGlobal<Sample>(2u, true);
            byte[] bytes = new byte[28];
            // The return value is the count copied, bounded by the array's 28 elements.
            Assert.Equal(28u, CMarshal.Copy(block, bytes));
            Assert.All(bytes, b => Assert.Equal(0, b));

            // Three bytes starting at offset 2 become 0xAB, so bytes 2 to 4 change and byte 5
            // stays 0.
            Assert.True(CMarshal.Memset(block, 0xAB, 3, 2));
            // A requested length of 100 still copies only 28, because the count is capped at the
            // array length.
            Assert.Equal(28u, CMarshal.Copy(block, bytes, 100));
            Assert.Equal(new byte[] { 0, 0, 0xAB, 0xAB, 0xAB, 0 }, bytes.Take(6));
            // Four bytes from offset 1 are cleared, so byte 2, set to 0xAB above, is zero again.
            Assert.True(CMarshal.MemsetZero(block, 4, 1));
            Assert.Equal(0, Marshal.ReadByte(block, 2));

            // Array to memory: two ints from index 1, written 4 bytes into the block.
            Assert.Equal(2u, CMarshal.Copy(new[] { 10, 20, 30, 40 }, block, 2, 1, 4));
            // An int is 4 bytes, so 20 lands at offset 4 and 30 at offset 8.
            Assert.Equal(20, Marshal.ReadInt32(block, 4));
            Assert.Equal(30, Marshal.ReadInt32(block, 8));
            // Memory to array: from byte 4 of the block into ints[1..].
            int[] ints = new int[3];
            // uint.MaxValue as the length is capped: ints has 3 slots and filling starts at index
            // 1, so 3 - 1 = 2 elements are copied.
            Assert.Equal(2u, CMarshal.Copy(block, ints, uint.MaxValue, 1, 4));
            Assert.Equal(new[] { 0, 20, 30 }, ints);
            double[] doubles = { 0.5, 1.5 };
            // Without counts the whole array goes to offset 0, 2 doubles in 16 bytes.
            Assert.Equal(2u, CMarshal.Copy(doubles, block));
            double[] back = new double[2];
            // One double read from byte 8 into back[1] picks up 1.5, while back[0] keeps 0.
            Assert.Equal(1u, CMarshal.Copy(block, back, 1, 1, 8));
            Assert.Equal(new[] { 0, 1.5 }, back);

            LogCapture.Take();
            // A start index of 2 on a 2-element array leaves no room, so nothing is copied.
            Assert.Equal(0u, CMarshal.Copy(block, new byte[2], 1, 2));
            // A string array, an empty source and a null pointer also copy nothing.
            Assert.Equal(0u, CMarshal.Copy(block, new string[2]));
            Assert.Equal(0u, CMarshal.Copy(new byte[0], block));
            Assert.Equal(0u, CMarshal.Copy(IntPtr.Zero, bytes));
            Assert.False(CMarshal.Memset(IntPtr.Zero, 1, 1));
            Assert.True(LogCapture.TookError());
            CMarshal.FreeHGlobal(block);
        }
    }
}
