/*
 * Wraps System.Runtime.InteropServices.Marshal so structs and primitive arrays can be sized,
 * placed in unmanaged HGlobal memory, read back and released. Bad arguments and caught exceptions
 * are reported through CLog.Error and come back as a sentinel result (0, false or IntPtr.Zero)
 * instead of a throw. Sizes flow from the SizeOf overloads into AllocHGlobal. The allocating
 * StructureToPtr and StructuresToPtr overloads then fill that block, and free it themselves if a
 * copy fails. On success the caller owns the pointer, reads it with PtrToStructure or Copy, and
 * releases it once with FreeHGlobal; the class keeps no state between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace SystemCore
{
    /// <summary>
    /// 序列化接口類別
    /// </summary>
    public static class CMarshal
    {
        /// <summary>
        /// 檢查構造體的實體大小
        /// </summary>
        /// <param name="type">構造體類別</param>
        /// <returns>構造體實體大小</returns>
        public static uint SizeOf(Type type)
        {
            // A null type cannot be measured, so 0 is returned. The AllocHGlobal overloads pass
            // such a 0 on, and their size check rejects it.
            if (type == null)
            {
                CLog.Error("Invalid type={0} for SizeOf().", type);
                return 0;
            }

            try
            {
                // Marshal.SizeOf gives the unmanaged size, which can differ from the managed size
                // because of layout and marshaling attributes. It throws for a type with no
                // marshalable layout; that exception is logged below and the method returns 0.
                return (uint)Marshal.SizeOf(type);
            }
            catch (Exception ex)
            {
                CLog.Error("Call SizeOf({0}) failed.", ex, type);
            }

            return 0;
        }

        /// <summary>
        /// 檢查構造體的實體大小
        /// </summary>
        /// <param name="structure">構造體物件</param>
        /// <returns>構造體實體大小</returns>
        public static uint SizeOf(object structure)
        {
            // Measures the runtime type of the boxed value, so a struct passed as object is sized
            // by its own type, not by object.
            if (structure == null)
            {
                CLog.Error("Invalid structure={0} for SizeOf().", structure);
                return 0;
            }

            return SizeOf(structure.GetType());
        }

        /// <summary>
        /// 檢查構造體的實體大小
        /// </summary>
        /// <typeparam name="TStructure">構造體泛型</typeparam>
        /// <returns>構造體實體大小</returns>
        public static uint SizeOf<TStructure>()
            where TStructure : struct
        {
            return SizeOf(typeof(TStructure));
        }

        /// <summary>
        /// 建立指定大小的非受控記憶體
        /// </summary>
        /// <param name="size">記憶體的大小</param>
        /// <param name="memsetZero">記憶體初始化為零</param>
        /// <returns>建立的記憶體區塊起始位置(建立失敗傳回 IntPtr.Zero)</returns>
        public static IntPtr AllocHGlobal(uint size, bool memsetZero = false)
        {
            // A 0 from any SizeOf overload ends up here, so a failed size lookup surfaces as
            // IntPtr.Zero rather than as a zero-byte block.
            if (size < 1)
            {
                CLog.Error("Invalid size={0} when memsetZero={1} for AllocHGlobal().", size, memsetZero);
                return IntPtr.Zero;
            }

            try
            {
                // 建立非受控記憶體
                IntPtr pointer = Marshal.AllocHGlobal((int)size);

                // Without memsetZero the block keeps whatever bytes were there before, so callers
                // that read before writing should ask for zeroing.
                if (memsetZero)
                {
                    // 將非受控記憶體初始化為零
                    MemsetZero(pointer, size);
                }

                // 傳回建立後的指標位置
                return pointer;
            }
            catch (Exception ex)
            {
                // Allocation failures such as OutOfMemoryException are logged and turned into
                // IntPtr.Zero, so callers test the pointer instead of catching.
                CLog.Error("Call AllocHGlobal({0}) failed.", ex, size);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// 建立指定型態的實體大小記憶體
        /// </summary>
        /// <param name="type">構造體類別</param>
        /// <param name="memsetZero">記憶體初始化為零</param>
        /// <returns>建立的記憶體區塊起始位置(建立失敗傳回 IntPtr.Zero)</returns>
        public static IntPtr AllocHGlobal(Type type, bool memsetZero = false)
        {
            if (type == null)
            {
                CLog.Error("Invalid type={0} when memsetZero={1} for AllocHGlobal().", type, memsetZero);
                return IntPtr.Zero;
            }

            return AllocHGlobal(SizeOf(type), memsetZero);
        }

        /// <summary>
        /// 建立指定構造體的實體大小記憶體
        /// </summary>
        /// <param name="structure">構造體物件</param>
        /// <param name="memsetZero">記憶體初始化為零</param>
        /// <returns>建立的記憶體區塊起始位置(建立失敗傳回 IntPtr.Zero)</returns>
        public static IntPtr AllocHGlobal(object structure, bool memsetZero = false)
        {
            // Only the size of the value's runtime type is used; the value itself is not copied
            // into the block.
            if (structure == null)
            {
                CLog.Error("Invalid structure={0} when memsetZero={1} for AllocHGlobal().", structure, memsetZero);
                return IntPtr.Zero;
            }

            return AllocHGlobal(SizeOf(structure), memsetZero);
        }

        /// <summary>
        /// 建立指定構造體的實體大小記憶體
        /// </summary>
        /// <typeparam name="TStructure">構造體泛型</typeparam>
        /// <param name="memsetZero">記憶體初始化為零</param>
        /// <returns>建立的記憶體區塊起始位置(建立失敗傳回 IntPtr.Zero)</returns>
        public static IntPtr AllocHGlobal<TStructure>(bool memsetZero = false)
            where TStructure : struct
        {
            return AllocHGlobal(SizeOf<TStructure>(), memsetZero);
        }

        /// <summary>
        /// 建立指定構造體(結構陣列)的實體大小記憶體
        /// </summary>
        /// <typeparam name="TStructure">構造體泛型</typeparam>
        /// <param name="count">構造體(結構陣列)的數量</param>
        /// <param name="memsetZero">記憶體初始化為零</param>
        /// <returns>建立的記憶體區塊起始位置(建立失敗傳回 IntPtr.Zero)</returns>
        public static IntPtr AllocHGlobal<TStructure>(uint count, bool memsetZero = false)
            where TStructure : struct
        {
            // A zero count would produce a zero size, so it is rejected here with a message that
            // names the count.
            if (count < 1)
            {
                CLog.Error("Invalid count={0} when memsetZero={1} for AllocHGlobal().", count, memsetZero);
                return IntPtr.Zero;
            }

            // The total is element size times count with no gap between elements; for example a
            // 12-byte struct with count 3 gives a 36-byte block. StructuresToPtr uses the same
            // stride to place each element.
            return AllocHGlobal(SizeOf<TStructure>() * count, memsetZero);
        }

        /// <summary>
        /// 釋放指定的構造體指標位置記憶體
        /// </summary>
        /// <param name="structurePtr">構造體指標位置</param>
        public static void FreeHGlobal(IntPtr structurePtr)
        {
            // Every allocating method here returns IntPtr.Zero on failure, so freeing it is a
            // silent no-op and a result can be passed through without testing it first.
            if (structurePtr == IntPtr.Zero)
            {
                // 不檢查 Log
                return;
            }

            try
            {
                // The pointer must come from Marshal.AllocHGlobal, as the AllocHGlobal overloads
                // here provide, and it must be freed only once; it is invalid after this call.
                Marshal.FreeHGlobal(structurePtr);
            }
            catch (Exception ex)
            {
                CLog.Error("Call FreeHGlobal({0}) failed.", ex, structurePtr);
            }
        }

        /// <summary>
        /// 複製構造體的實體大小資料至非受控記憶體
        /// </summary>
        /// <typeparam name="TStructure">構造體泛型</typeparam>
        /// <param name="structure">來源構造體物件</param>
        /// <param name="structurePtr">目的構造體指標位置</param>
        /// <param name="deleteOld">請求處理時刪除舊有的參考內容</param>
        /// <returns>傳回 true 代表成功，傳回 false 則失敗</returns>
        public static bool StructureToPtr<TStructure>(ref TStructure structure, IntPtr structurePtr, bool deleteOld = false)
            where TStructure : struct
        {
            // This overload never allocates, so the caller must supply a block at least
            // SizeOf<TStructure>() bytes long.
            if (structurePtr == IntPtr.Zero)
            {
                CLog.Error("Invalid structurePtr={0} when structure={1}, deleteOld={2} for StructureToPtr().", structurePtr, structure, deleteOld);
                return false;
            }

            try
            {
                // The struct is boxed for Marshal.StructureToPtr. With deleteOld true, Marshal
                // first releases substructures referenced by the data already at the pointer, so
                // that flag belongs only on a block that holds an earlier written struct, not on
                // uninitialized memory.
                Marshal.StructureToPtr(structure, structurePtr, deleteOld);
                return true;
            }
            catch (Exception ex)
            {
                // Marshaling errors, such as a field type Marshal cannot convert, are logged and
                // reported as false.
                CLog.Error("Call StructureToPtr({0}, {1}, {2}) failed.", ex, structure, structurePtr, deleteOld);
            }

            return false;
        }

        /// <summary>
        /// 複製構造體的實體大小資料至非受控記憶體
        /// </summary>
        /// <typeparam name="TStructure">構造體泛型</typeparam>
        /// <param name="structure">來源構造體物件</param>
        /// <param name="structurePtr">目的構造體指標位置</param>
        /// <param name="deleteOld">請求處理時刪除舊有的參考內容</param>
        /// <returns>傳回 true 代表成功，傳回 false 則失敗</returns>
        public static bool StructureToPtr<TStructure>(TStructure structure, IntPtr structurePtr, bool deleteOld = false)
            where TStructure : struct
        {
            return StructureToPtr<TStructure>(ref structure, structurePtr, deleteOld);
        }

        /// <summary>
        /// 複製構造體的實體大小資料至非受控記憶體
        /// </summary>
        /// <typeparam name="TStructure">構造體泛型</typeparam>
        /// <param name="structure">來源構造體物件</param>
        /// <returns>目的構造體指標位置(傳回 IntPtr.Zero 則失敗)</returns>
        public static IntPtr StructureToPtr<TStructure>(ref TStructure structure)
            where TStructure : struct
        {
            // 建立非受控記憶體
            IntPtr structurePtr = AllocHGlobal(structure);

            // The block comes from AllocHGlobal(object), which sizes it by the struct's runtime
            // type and leaves it unzeroed. A failed allocation is passed through as IntPtr.Zero.
            if (structurePtr == IntPtr.Zero)
            {
                return structurePtr;
            }

            // The default deleteOld of false is used because the fresh block holds no earlier
            // struct whose references could be released.
            if (StructureToPtr<TStructure>(structure, structurePtr))
            {
                return structurePtr;
            }

            // 釋放非受控記憶體
            FreeHGlobal(structurePtr);

            // The block was already freed, so a failed copy leaves nothing allocated and nothing
            // for the caller to free.
            return IntPtr.Zero;
        }

        /// <summary>
        /// 複製構造體的實體大小資料至非受控記憶體
        /// </summary>
        /// <typeparam name="TStructure">構造體泛型</typeparam>
        /// <param name="structure">來源構造體物件</param>
        /// <returns>目的構造體指標位置(傳回 IntPtr.Zero 則失敗)</returns>
        public static IntPtr StructureToPtr<TStructure>(TStructure structure)
            where TStructure : struct
        {
            return StructureToPtr<TStructure>(ref structure);
        }

        /// <summary>
        /// 複製構造體(結構陣列)的實體大小資料至非受控記憶體
        /// </summary>
        /// <typeparam name="TStructure">構造體泛型</typeparam>
        /// <param name="structures">來源構造體(結構陣列)物件</param>
        /// <param name="structurePtr">目的構造體指標位置</param>
        /// <param name="deleteOld">請求處理時刪除舊有的參考內容</param>
        /// <returns>傳回 true 代表成功，傳回 false 則失敗</returns>
        public static bool StructuresToPtr<TStructure>(TStructure[] structures, IntPtr structurePtr, bool deleteOld = false)
            where TStructure : struct
        {
            // Null and empty arrays are refused, so a true result means at least one element was
            // written.
            if (structures == null || structures.Length < 1)
            {
                CLog.Error("Invalid structures={0} when structurePtr={1}, deleteOld={2} for StructuresToPtr().", structures, structurePtr, deleteOld);
                return false;
            }

            // The caller supplies the block, and it must hold structures.Length elements of
            // SizeOf<TStructure>() bytes each.
            if (structurePtr == IntPtr.Zero)
            {
                CLog.Error("Invalid structurePtr={0} when structures={1}, deleteOld={2} for StructuresToPtr().", structurePtr, structures, deleteOld);
                return false;
            }

            // 複製多個構造體(結構陣列)物件至指定位置
            for (int i = 0; i < structures.Length; i++)
            {
                // 取得指標位置 = 指定位置 + 一個構造體的大小 * 索引值
                IntPtr elementPtr = (IntPtr)(structurePtr.ToInt64() + SizeOf<TStructure>() * i);

                // Element i goes to structurePtr plus i times the element size; for example, with
                // 8-byte elements index 2 starts 16 bytes in. The first failure returns false,
                // leaving earlier elements written and later ones untouched, and nothing is freed
                // because this overload does not own the block.
                if (!StructureToPtr<TStructure>(ref structures[i], elementPtr, deleteOld))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 複製構造體(結構陣列)的實體大小資料至非受控記憶體
        /// </summary>
        /// <typeparam name="TStructure">構造體泛型</typeparam>
        /// <param name="structures">來源構造體(結構陣列)物件</param>
        /// <returns>目的構造體指標位置(傳回 IntPtr.Zero 則失敗)</returns>
        public static IntPtr StructuresToPtr<TStructure>(TStructure[] structures)
            where TStructure : struct
        {
            // Null and empty arrays are refused before anything is allocated.
            if (structures == null || structures.Length < 1)
            {
                CLog.Error("Invalid structures={0} for StructuresToPtr().", structures);
                return IntPtr.Zero;
            }

            // 建立非受控記憶體
            IntPtr structurePtr = AllocHGlobal<TStructure>((uint)structures.Length);

            // The block is element size times Length bytes, not zeroed; a failed allocation is
            // passed through as IntPtr.Zero.
            if (structurePtr == IntPtr.Zero)
            {
                return structurePtr;
            }

            // 複製多個構造體(結構陣列)物件至指定位置
            for (int i = 0; i < structures.Length; i++)
            {
                // 取得指標位置 = 指定位置 + 一個構造體的大小 * 索引值
                IntPtr elementPtr = (IntPtr)(structurePtr.ToInt64() + SizeOf<TStructure>() * i);

                // The first failing element frees the whole block, including elements already
                // written, so the caller gets either a fully filled block or IntPtr.Zero.
                if (!StructureToPtr<TStructure>(ref structures[i], elementPtr))
                {
                    // 釋放非受控記憶體
                    FreeHGlobal(structurePtr);

                    return IntPtr.Zero;
                }
            }

            return structurePtr;
        }

        /// <summary>
        /// 複製非受控記憶體資料至構造體
        /// </summary>
        /// <typeparam name="TStructure">構造體泛型</typeparam>
        /// <param name="structurePtr">來源構造體指標位置</param>
        /// <param name="structure">目的構造體物件,需傳入參考指標</param>
        /// <returns>傳回 true 代表成功，傳回 false 則失敗</returns>
        public static bool PtrToStructure<TStructure>(IntPtr structurePtr, ref TStructure structure)
            where TStructure : struct
        {
            // On this path, and when an exception is caught below, the ref argument keeps the
            // value it had on entry.
            if (structurePtr == IntPtr.Zero)
            {
                CLog.Error("Invalid structurePtr={0} when structure={1} for PtrToStructure().", structurePtr, structure);
                return false;
            }

            try
            {
                // Marshal.PtrToStructure builds a boxed instance from the bytes at the pointer,
                // which is then unboxed into the caller's variable. The pointer must reference at
                // least SizeOf<TStructure>() readable bytes.
                structure = (TStructure)Marshal.PtrToStructure(structurePtr, typeof(TStructure));
                return true;
            }
            catch (Exception ex)
            {
                CLog.Error("Call PtrToStructure({0}, {1}) failed.", ex, structurePtr, structure);
            }

            return false;
        }

        /// <summary>
        /// 複製非受控記憶體資料至構造體
        /// </summary>
        /// <typeparam name="TStructure">構造體泛型</typeparam>
        /// <param name="structurePtr">來源構造體指標位置</param>
        /// <returns>目的構造體物件</returns>
        public static TStructure PtrToStructure<TStructure>(IntPtr structurePtr)
            where TStructure : struct
        {
            // Starting from the default value means a failure returns an all-default struct.
            // Callers that must detect failure use the ref overload, which returns a flag.
            TStructure structure = new TStructure();

            PtrToStructure<TStructure>(structurePtr, ref structure);

            return structure;
        }

        /// <summary>
        /// 使用指定值初始化非受控記憶體
        /// </summary>
        /// <param name="pointer">記憶體起始位置指標</param>
        /// <param name="value">初始化值</param>
        /// <param name="length">記憶體長度</param>
        /// <param name="startIndex">偏移起始位址的相對長度位置</param>
        /// <returns>傳回 true 為成功，傳回 false 則失敗</returns>
        public static bool Memset(IntPtr pointer, byte value, uint length, uint startIndex = 0)
        {
            // Only a null pointer is checked. The caller must keep startIndex plus length inside
            // the block, because the writes are not bounded by any allocation size.
            if (pointer == IntPtr.Zero)
            {
                CLog.Error("Invalid pointer={0} when value={1}, length={2}, startIndex={3} for Memset().", pointer, value, length, startIndex);
                return false;
            }

            // 設定起始位址資料的偏移量
            pointer = (IntPtr)(pointer.ToInt64() + startIndex);

            // 初始化非受控記憶體
            for (uint i = 0; i < length; i++)
            {
                try
                {
                    // startIndex was already added to pointer, so byte i lands at pointer plus
                    // startIndex plus i; for example, startIndex 4 and length 3 write offsets 4, 5
                    // and 6. A length of 0 writes nothing and returns true.
                    Marshal.WriteByte(pointer, (int)i, value);
                }
                catch (Exception ex)
                {
                    CLog.Error("Call WriteByte({0}, {1}, {2}) failed.", ex, pointer, i, value);
                    // The first failing write stops with false, and bytes written before it keep
                    // the new value.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 歸零非受控記憶體空間
        /// </summary>
        /// <param name="pointer">記憶體起始位置指標</param>
        /// <param name="length">記憶體長度</param>
        /// <param name="startIndex">偏移起始位址的相對長度位置</param>
        /// <returns>傳回 true 為成功，傳回 false 則失敗</returns>
        public static bool MemsetZero(IntPtr pointer, uint length, uint startIndex = 0)
        {
            // Because it delegates to Memset, it has the same range rules and partial-write
            // behavior.
            return Memset(pointer, 0, length, startIndex);
        }

        /// <summary>
        /// 複製非受控記憶體至陣列
        /// </summary>
        /// <param name="source">來源非受控記憶體</param>
        /// <param name="destination">目的陣列</param>
        /// <param name="destinationLength">目的陣列長度，若指定的長度超過目的陣列長度則將以陣列長度為主</param>
        /// <param name="destinationStartIndex">目的陣列起始位置</param>
        /// <param name="sourceStartIndex">偏移來源起始位址的相對長度位置</param>
        /// <returns>實際拷貝的目的陣列長度，傳回 0 為失敗</returns>
        public static uint Copy(IntPtr source, Array destination, uint destinationLength = uint.MaxValue, uint destinationStartIndex = 0, uint sourceStartIndex = 0)
        {
            if (source == IntPtr.Zero || destination == null)
            {
                CLog.Error("Invalid source={0}, destination={1} when destinationLength={2}, destinationStartIndex={3}, sourceStartIndex={4} for Copy().", source, destination, destinationLength, destinationStartIndex, sourceStartIndex);
                return 0;
            }

            // A start index at or past the array's end leaves nothing to fill, so it is reported
            // as failure.
            if (destinationStartIndex >= destination.Length)
            {
                CLog.Error("The destinationStartIndex={0} is over {1} when source={2}, destination={3}, destinationLength={4}, sourceStartIndex={5} for Copy().", destinationStartIndex, destination.Length, source, destination, destinationLength, sourceStartIndex);
                return 0;
            }

            // uint.MaxValue means copy to the end of the array, and an explicit count that would
            // overrun is clamped the same way. For example, an array of 10 with start 4 and count
            // 100 copies 6 elements.
            if (destinationLength == uint.MaxValue || (destinationStartIndex + destinationLength) > destination.Length)
            {
                // 設定目的陣列的實際長度
                destinationLength = (uint)destination.Length - destinationStartIndex;
            }

            try
            {
                // 設定起始位址資料的偏移量
                source = (IntPtr)(source.ToInt64() + sourceStartIndex);

                // 資料類型無符號轉換，byte 與 sbyte 則轉型至位元陣列，char 與 short 則轉型至整數陣列，
                // 這裡可視為一種擴充機制，此處由於 Copy() 是使用原始記憶體的資料，大方向是無需受到影響的，
                // 其餘的陣列元素都各自維持原始的記憶體大小不受影響
                if (destination is byte[])
                {
                    // destinationLength and destinationStartIndex count elements, while
                    // sourceStartIndex counts bytes. For example, copying 4 elements into an int[]
                    // with sourceStartIndex 8 reads 16 bytes starting 8 bytes past source.
                    Marshal.Copy(source, (byte[])destination, (int)destinationStartIndex, (int)destinationLength);
                }
                else if (destination is char[])
                {
                    Marshal.Copy(source, (char[])destination, (int)destinationStartIndex, (int)destinationLength);
                }
                else if (destination is short[])
                {
                    Marshal.Copy(source, (short[])destination, (int)destinationStartIndex, (int)destinationLength);
                }
                else if (destination is int[])
                {
                    Marshal.Copy(source, (int[])destination, (int)destinationStartIndex, (int)destinationLength);
                }
                else if (destination is long[])
                {
                    Marshal.Copy(source, (long[])destination, (int)destinationStartIndex, (int)destinationLength);
                }
                else if (destination is float[])
                {
                    Marshal.Copy(source, (float[])destination, (int)destinationStartIndex, (int)destinationLength);
                }
                else if (destination is double[])
                {
                    Marshal.Copy(source, (double[])destination, (int)destinationStartIndex, (int)destinationLength);
                }
                else if (destination is IntPtr[])
                {
                    Marshal.Copy(source, (IntPtr[])destination, (int)destinationStartIndex, (int)destinationLength);
                }
                else
                {
                    // Other element types, such as object[], return 0 without copying.
                    CLog.Error("Invalid destination={0} when source={1}, destinationLength={2}, destinationStartIndex={3}, sourceStartIndex={4} for Copy().", destination, source, destinationLength, destinationStartIndex, sourceStartIndex);
                    return 0;
                }

                // The count is in elements, not bytes, and equals the length after clamping.
                return destinationLength;
            }
            catch (Exception ex)
            {
                CLog.Error("Call Copy({0}, {1}, {2}, {3}) failed.", ex, source, destination, destinationStartIndex, destinationLength);
            }

            return 0;
        }

        /// <summary>
        /// 複製陣列至非受控記憶體
        /// </summary>
        /// <param name="source">來源陣列</param>
        /// <param name="destination">目的非受控記憶體</param>
        /// <param name="sourceLength">來源陣列長度，若指定的長度超過來源陣列長度則將以陣列長度為主</param>
        /// <param name="sourceStartIndex">來源陣列起始位置</param>
        /// <param name="destinationStartIndex">偏移目的起始位址的相對長度位置</param>
        /// <returns>實際拷貝的來源陣列長度，傳回 0 為失敗</returns>
        public static uint Copy(Array source, IntPtr destination, uint sourceLength = uint.MaxValue, uint sourceStartIndex = 0, uint destinationStartIndex = 0)
        {
            // Mirrors the copy above with the roles swapped: sourceStartIndex and sourceLength
            // count array elements, and destinationStartIndex is a byte offset into the unmanaged
            // block.
            if (source == null || destination == IntPtr.Zero)
            {
                CLog.Error("Invalid source={0}, destination={1} when sourceLength={2}, sourceStartIndex={3}, destinationStartIndex={4} for Copy().", source, destination, sourceLength, sourceStartIndex, destinationStartIndex);
                return 0;
            }

            if (sourceStartIndex >= source.Length)
            {
                CLog.Error("The sourceStartIndex={0} is over {1} when source={2}, destination={3}, sourceLength={4}, destinationStartIndex={5} for Copy().", sourceStartIndex, source.Length, source, destination, sourceLength, destinationStartIndex);
                return 0;
            }

            // The length is clamped to the elements left after sourceStartIndex; a 5-element array
            // starting at 2 copies 3 whether sourceLength is uint.MaxValue or 50. Only the array
            // side is bounded, so the block must have room for that many elements after
            // destinationStartIndex.
            if (sourceLength == uint.MaxValue || (sourceStartIndex + sourceLength) > source.Length)
            {
                // 設定來源陣列的實際長度
                sourceLength = (uint)source.Length - sourceStartIndex;
            }

            try
            {
                // 設定目的指標位置的偏移量
                destination = (IntPtr)(destination.ToInt64() + destinationStartIndex);

                // 資料類型無符號轉換，byte 與 sbyte 則轉型至位元陣列，char 與 short 則轉型至整數陣列，
                // 這裡可視為一種擴充機制，此處由於 Copy() 是使用原始記憶體的資料，大方向是無需受到影響的，
                // 其餘的陣列元素都各自維持原始的記憶體大小不受影響
                if (source is byte[])
                {
                    // Each branch writes elements of the array's own size; for example, 3 doubles
                    // fill 24 bytes.
                    Marshal.Copy((byte[])source, (int)sourceStartIndex, destination, (int)sourceLength);
                }
                else if (source is char[])
                {
                    Marshal.Copy((char[])source, (int)sourceStartIndex, destination, (int)sourceLength);
                }
                else if (source is short[])
                {
                    Marshal.Copy((short[])source, (int)sourceStartIndex, destination, (int)sourceLength);
                }
                else if (source is int[])
                {
                    Marshal.Copy((int[])source, (int)sourceStartIndex, destination, (int)sourceLength);
                }
                else if (source is long[])
                {
                    Marshal.Copy((long[])source, (int)sourceStartIndex, destination, (int)sourceLength);
                }
                else if (source is float[])
                {
                    Marshal.Copy((float[])source, (int)sourceStartIndex, destination, (int)sourceLength);
                }
                else if (source is double[])
                {
                    Marshal.Copy((double[])source, (int)sourceStartIndex, destination, (int)sourceLength);
                }
                else if (source is IntPtr[])
                {
                    Marshal.Copy((IntPtr[])source, (int)sourceStartIndex, destination, (int)sourceLength);
                }
                else
                {
                    CLog.Error("Invalid source={0} when destination={1}, sourceLength={2}, sourceStartIndex={3}, destinationStartIndex={4} for Copy().", source, destination, sourceLength, sourceStartIndex, destinationStartIndex);
                    return 0;
                }

                return sourceLength;
            }
            catch (Exception ex)
            {
                CLog.Error("Call Copy({0}, {1}, {2}, {3}) failed.", ex, source, destination, sourceStartIndex, sourceLength);
            }

            return 0;
        }
    }
}
