/*
 * Extension helpers for arrays: a test for null or empty arrays that looks at every dimension,
 * Join wrappers that turn null input or a thrown exception into a logged empty string,
 * element-wise equality for flat and jagged arrays, and bounded copy and convert routines for
 * one-dimensional, rectangular two-dimensional and jagged arrays. Each public Copy first runs
 * shared checks (CheckOnConvert, then CheckCopy1, CheckCopy2 or CheckCopy2X). These reject nulls
 * and out-of-range start indices and turn the requested length into exclusive end bounds. The Copy
 * then walks source and target in step until either bound is reached. Jagged copies hand each row
 * to the one-dimensional Copy, and the ToArray methods allocate a target shaped like the source
 * and fill it through Copy. A false return or null result means validation failed, while
 * per-element conversion errors are logged and replaced by a default without failing the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SystemCore
{
    public static class CArray
    {
        /// <summary>
        /// 檢查陣列是否為 null 或是長度小於等於零
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(this Array array)
        {
            // null 則回傳 true
            if (array == null)
                return true;
            // An array of any rank counts as empty when any one of its dimensions has length zero,
            // even if the others do not; for example an int[3,0] returns true although its first
            // dimension has three entries.
            for (int i = 0; i < array.Rank; ++i)
            {
                if (array.GetLength(i) <= 0)
                    return true;
            }
            // Reached only when every dimension has at least one element.
            return false;
        }

        /// <summary>
        /// 合併陣列
        /// </summary>
        /// <param name="separator">分隔符號</param>
        /// <param name="values">要合併的陣列</param>
        /// <returns>string</returns>
        public static string Join(string separator, params string[] values)
        {
            // A null params array is logged and answered with an empty string, the same result a
            // call with no values gives, so the result alone can't tell the two apart.
            if (values == null)
            {
                CLog.Error("Invalid values={0} by separator={1} for Join().", values, separator);
                return string.Empty;
            }
            // An exception from string.Join is logged with the values and separator, and the
            // method falls through to the empty string below.
            try { return string.Join(separator, values); }
            catch (Exception ex) { CLog.Error("Join {0} failed by {1}.", ex, values, separator); }
            return string.Empty;
        }

        /// <summary>
        /// 合併陣列
        /// </summary>
        /// <param name="values">要合併的陣列</param>
        /// <param name="separator">分隔符號</param>
        /// <param name="startIndex">起始 Index</param>
        /// <param name="count">合併數量</param>
        /// <returns>string</returns>
        public static string Join(this string[] values, string separator, int startIndex = 0, int count = int.MaxValue)
        {
            // The start and count are clamped rather than rejected, so out-of-range values give a
            // shorter or empty result instead of an exception.
            if (values == null)
            {
                CLog.Error("Invalid values={0} by separator={1} from [{2}] to [{3}] for Join().", values, separator, startIndex, startIndex + count);
                return string.Empty;
            }
            // A start at or past the end, or a count below one, leaves nothing to join; an empty
            // array with a start of zero or more ends here, because any such start is at least its
            // length of zero.
            if (startIndex >= values.Length || count < 1)
                return string.Empty;
            // A negative start is moved to the first element and the count still applies from
            // there, so start -2 with count 3 on a five-element array joins elements 0 to 2.
            if (startIndex < 0)
                startIndex = 0;
            // Trimming count to the elements left keeps string.Join inside the array: with 5
            // values, start 3 and the default count, count becomes 2 and elements 3 and 4 are
            // joined.
            count = Math.Min(count, values.Length - startIndex);
            // The join is still guarded after clamping; an exception is logged with the clamped
            // range and ends as an empty string.
            try { return string.Join(separator, values, startIndex, count); }
            catch (Exception ex) { CLog.Error("Join {0} failed by {1} from [{2}] to [{3}].", ex, values, separator, startIndex, startIndex + count); }
            return string.Empty;
        }

        /// <summary>
        /// 合併陣列
        /// </summary>
        /// <param name="values">要合併的陣列</param>
        /// <param name="separator">分隔符號</param>
        /// <returns>string</returns>
        public static string Join(this IEnumerable<string> values, string separator)
        {
            // The sequence is enumerated inside the try below, so an exception thrown by a lazy
            // source while it is read is also logged and turned into an empty string.
            if (values == null)
            {
                CLog.Error("Invalid values={0} by separator={1} for Join().", values, separator);
                return string.Empty;
            }
            try { return string.Join(separator, values); }
            catch (Exception ex) { CLog.Error("Join {0} failed by {1}.", ex, values, separator); }
            return string.Empty;
        }

        /// <summary>
        /// 合併陣列
        /// </summary>
        /// <param name="separator">分隔符號</param>
        /// <param name="values">要合併的陣列</param>
        /// <returns>string</returns>
        public static string Join(string separator, params object[] values)
        {
            // Object values are joined by string.Join, which formats each value with its string
            // form.
            if (values == null)
            {
                CLog.Error("Invalid values={0} by separator={1} for Join().", values, separator);
                return string.Empty;
            }
            try { return string.Join(separator, values); }
            catch (Exception ex) { CLog.Error("Join {0} failed by {1}.", ex, values, separator); }
            return string.Empty;
        }

        /// <summary>
        /// 合併陣列
        /// </summary>
        /// <typeparam name="T">陣列類型</typeparam>
        /// <param name="values">要合併的陣列</param>
        /// <param name="separator">分隔符號</param>
        /// <returns>string</returns>
        public static string Join<T>(this IEnumerable<T> values, string separator)
        {
            // Same null handling as the string overloads; a null sequence is logged and gives an
            // empty string.
            if (values == null)
            {
                CLog.Error("Invalid values={0} by separator={1} for Join().", values, separator);
                return string.Empty;
            }
            // string.Join formats each element of the generic sequence, and as with the string
            // sequence a lazy source is enumerated inside the try.
            try { return string.Join(separator, values); }
            catch (Exception ex) { CLog.Error("Join {0} failed by {1}.", ex, values, separator); }
            return string.Empty;
        }

        /// <summary>
        /// 比較兩個陣列內容是否一致
        /// </summary>
        /// <typeparam name="TArray">陣列類型</typeparam>
        /// <param name="array1">陣列1</param>
        /// <param name="array2">陣列2</param>
        /// <returns>bool</returns>
        public static bool Equals<TArray>(TArray[] array1, TArray[] array2)
        {
            // Reference equality comes first, so two nulls or the same instance are equal;
            // otherwise both must be non-null and SequenceEqual compares lengths and then elements
            // in order with the default equality comparer for TArray.
            return object.ReferenceEquals(array1, array2) ||
                (array1 != null && array2 != null && array1.SequenceEqual(array2));
        }

        /// <summary>
        /// 比較兩個陣列內容是否一致
        /// </summary>
        /// <typeparam name="TArray">陣列類型</typeparam>
        /// <param name="array1">陣列1</param>
        /// <param name="array2">陣列2</param>
        /// <returns>bool</returns>
        public static bool Equals<TArray>(TArray[][] array1, TArray[][] array2)
        {
            // The same instance or two nulls match at once.
            if (object.ReferenceEquals(array1, array2))
                return true;
            // A null on one side or different outer lengths end the comparison as unequal.
            if (array1 == null || array2 == null || array1.Length != array2.Length)
                return false;
            for (int i = 0; i < array1.Length; ++i)
            {
                // Each pair of rows goes to the one-dimensional overload, so two null rows at the
                // same position count as equal while a null and an empty row do not; for example
                // {{1,2},null} equals {{1,2},null} but not {{1,2},{}}.
                if (!Equals(array1[i], array2[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Converter guard called first by every converting Copy, so a null onConvert fails the
        /// call before any element is written.
        /// </summary>
        static bool CheckOnConvert(object onConvert, string nameForLog)
        {
            if (onConvert != null)
                return true;
            CLog.Error("Invalid onConvert in Copy({0}).", nameForLog);
            return false;
        }

        /// <summary>
        /// Shared validation for one-dimensional copies. On success fromLength and toLength hold
        /// exclusive end indices, not counts: each is the array's length, cut to start plus length
        /// when a length is given. For example, a 10-element source with fromIndex 2 and length 3
        /// gets fromLength 5, and a 3-element target with toIndex 1 gets toLength 3, so the
        /// caller's loop copies source 2 and 3 into target 1 and 2 and stops at the target's end.
        /// </summary>
        static bool CheckCopy1(Array fromArray, Array toArray, string nameForLog, uint length, uint fromIndex, uint toIndex,
            ref uint fromLength, ref uint toLength
        )
        {
            if (fromArray == null || toArray == null)
            {
                CLog.Error("Invalid fromArray={0}, toArray={1} in Copy({2}).", fromArray, toArray, nameForLog);
                return false;
            }
            // Array.Length is the total element count; no rank test is made here, and the callers
            // use it as a single-index range.
            fromLength = (uint)fromArray.Length;
            toLength = (uint)toArray.Length;
            // Index 0 is the start of any array, so an empty one passes with nothing to copy.
            if (fromIndex > 0 && fromIndex >= fromLength)
            {
                CLog.Error("The fromIndex({0}) is greater than or equal fromArray 1 dimension length({1}) in Copy({2}).",
                    fromIndex, fromLength, nameForLog);
                return false;
            }
            if (toIndex > 0 && toIndex >= toLength)
            {
                CLog.Error("The toIndex({0}) is greater than or equal toArray 1 dimension length({1}) in Copy({2}).",
                    toIndex, toLength, nameForLog);
                return false;
            }
            // uint.MaxValue means no limit and leaves both ends at the array lengths; any other
            // length, including zero, caps each end at its start plus length, so a length of zero
            // copies nothing.
            if (length != uint.MaxValue)
            {
                fromLength = Math.Min(fromIndex + length, fromLength);
                toLength = Math.Min(toIndex + length, toLength);
            }
            return true;
        }

        /// <summary>
        /// 1 維陣列複製, 陣列類型需可轉換
        /// </summary>
        /// <typeparam name="TFrom">來源陣列索引型態</typeparam>
        /// <typeparam name="TTo">目的陣列索引型態</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="toArray">目的陣列</param>
        /// <param name="onConvert">轉換函式</param>
        /// <param name="defaultValue">轉換異常時的預設值</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <param name="length">複製長度</param>
        /// <param name="fromIndex">來源陣列起始位置</param>
        /// <param name="toIndex">目的陣列起始位置</param>
        /// <returns>bool</returns>
        public static bool Copy<TFrom, TTo>(
            this TFrom[] fromArray, TTo[] toArray,
            Converter<TFrom, TTo> onConvert, TTo defaultValue = default(TTo), string nameForLog = "",
            uint length = uint.MaxValue, uint fromIndex = 0, uint toIndex = 0
        )
        {
            // The converter is checked before the arrays, so a null onConvert is reported even
            // when both arrays are valid.
            if (!CheckOnConvert(onConvert, nameForLog))
                return false;
            // Outputs of CheckCopy1; the zero values are overwritten when it succeeds.
            uint fromLength = 0, toLength = 0;
            if (!CheckCopy1(fromArray, toArray, nameForLog, length, fromIndex, toIndex,
                ref fromLength, ref toLength
            ))
                return false;
            // fromIndex and toIndex are the method's own copies of the start positions and serve
            // as cursors; the loop ends at whichever end bound comes first, so the number copied
            // is the smaller of the two ranges.
            while (fromIndex < fromLength && toIndex < toLength)
            {
                // Each element is converted on its own, so one failing conversion does not stop
                // the rest.
                try { toArray[toIndex] = onConvert(fromArray[fromIndex]); }
                catch (Exception ex)
                {
                    // On a thrown conversion the target slot gets defaultValue and the failure is
                    // logged with both positions and the source value; the method still returns
                    // true, so true means the arguments were valid, not that every element
                    // converted.
                    toArray[toIndex] = defaultValue;
                    CLog.Error("Copy [{0}]({1}) to {2}[{3}] failed in Copy({4}).", ex,
                        fromIndex, fromArray[fromIndex], toArray.GetType(), toIndex, nameForLog);
                }
                ++fromIndex;
                ++toIndex;
            }
            return true;
        }

        /// <summary>
        /// 1 維陣列複製, 陣列類型相同
        /// </summary>
        /// <typeparam name="TValue">陣列類型</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="toArray">目的陣列</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <param name="length">複製長度</param>
        /// <param name="fromIndex">來源陣列起始位置</param>
        /// <param name="toIndex">目的陣列起始位置</param>
        /// <returns>bool</returns>
        public static bool Copy<TValue>(
            this TValue[] fromArray, TValue[] toArray, string nameForLog = "",
            uint length = uint.MaxValue, uint fromIndex = 0, uint toIndex = 0
        )
        {
            // Same-type copy with no converter and no per-element try: elements are assigned
            // directly, so for reference types the target refers to the same objects as the
            // source.
            uint fromLength = 0, toLength = 0;
            if (!CheckCopy1(fromArray, toArray, nameForLog, length, fromIndex, toIndex,
                ref fromLength, ref toLength
            ))
                return false;
            // Cursors and bounds work exactly as in the converting overload above.
            while (fromIndex < fromLength && toIndex < toLength)
            {
                toArray[toIndex] = fromArray[fromIndex];
                ++fromIndex;
                ++toIndex;
            }
            return true;
        }

        /// <summary>
        /// 1 維陣列複製, 陣列類型需可轉換
        /// </summary>
        /// <typeparam name="TTo">目的陣列索引型態</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="toArray">目的陣列</param>
        /// <param name="onConvert">轉換函式</param>
        /// <param name="defaultValue">轉換異常時的預設值</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <param name="length">複製長度</param>
        /// <param name="fromIndex">來源陣列起始位置</param>
        /// <param name="toIndex">目的陣列起始位置</param>
        /// <returns>bool</returns>
        public static bool Copy<TTo>(
            this Array fromArray, TTo[] toArray,
            Converter<object, TTo> onConvert, TTo defaultValue = default(TTo), string nameForLog = "",
            uint length = uint.MaxValue, uint fromIndex = 0, uint toIndex = 0
        )
        {
            // Like the typed converting Copy, but the source may be any Array; each element is
            // read with GetValue, boxed as object and passed to onConvert.
            if (!CheckOnConvert(onConvert, nameForLog))
                return false;
            uint fromLength = 0, toLength = 0;
            if (!CheckCopy1(fromArray, toArray, nameForLog, length, fromIndex, toIndex,
                ref fromLength, ref toLength
            ))
                return false;
            while (fromIndex < fromLength && toIndex < toLength)
            {
                // GetValue takes the uint cursor through its long-index overload.
                try { toArray[toIndex] = onConvert(fromArray.GetValue(fromIndex)); }
                catch (Exception ex)
                {
                    toArray[toIndex] = defaultValue;
                    CLog.Error("Copy [{0}]({1}) to {2}[{3}] failed in Copy({4}).", ex,
                        fromIndex, fromArray.GetValue(fromIndex), toArray.GetType(), toIndex, nameForLog);
                }
                ++fromIndex;
                ++toIndex;
            }
            return true;
        }

        /// <summary>
        /// 1 維陣列複製, 陣列類型相同
        /// </summary>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="toArray">目的陣列</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <param name="length">複製長度</param>
        /// <param name="fromIndex">來源陣列起始位置</param>
        /// <param name="toIndex">目的陣列起始位置</param>
        /// <returns>bool</returns>
        public static bool Copy(
            this Array fromArray, Array toArray, string nameForLog = "",
            uint length = uint.MaxValue, uint fromIndex = 0, uint toIndex = 0
        )
        {
            // Untyped copy between any two arrays with no converter; each value moves through
            // GetValue and SetValue.
            uint fromLength = 0, toLength = 0;
            if (!CheckCopy1(fromArray, toArray, nameForLog, length, fromIndex, toIndex,
                ref fromLength, ref toLength
            ))
                return false;
            while (fromIndex < fromLength && toIndex < toLength)
            {
                // SetValue checks the value against the target's element type at run time, so a
                // type mismatch throws here instead of failing to compile.
                try { toArray.SetValue(fromArray.GetValue(fromIndex), toIndex); }
                catch (Exception ex)
                {
                    // On failure only a log entry is written: unlike the converting overloads
                    // there is no default value, so this step assigns nothing to that target slot.
                    CLog.Error("Copy [{0}]({1}) to {2}[{3}] failed in Copy({4}).", ex,
                        fromIndex, fromArray.GetValue(fromIndex), toArray.GetType(), toIndex, nameForLog);
                }
                ++fromIndex;
                ++toIndex;
            }
            return true;
        }

        /// <summary>
        /// Validation for rectangular two-dimensional copies. Index 1 and length 1 refer to
        /// GetLength(1), the second subscript, and index 2 and length 2 to GetLength(0), the first
        /// subscript, so the Copy loops index as [index2, index1]. As with CheckCopy1, the four ref
        /// outputs become exclusive end indices after any length cap; for example a [3,4] source
        /// with fromIndex1 1 and length1 2 gets fromLength1 3 and fromLength2 3.
        /// </summary>
        static bool CheckCopy2(Array fromArray, Array toArray, string nameForLog,
            uint length1, uint length2, uint fromIndex1, uint fromIndex2, uint toIndex1, uint toIndex2,
            ref uint fromLength1, ref uint fromLength2, ref uint toLength1, ref uint toLength2
        )
        {
            if (fromArray == null || toArray == null)
            {
                CLog.Error("Invalid fromArray={0}, toArray={1}, in Copy({2}).", fromArray, toArray, nameForLog);
                return false;
            }
            // Both arrays must have rank two, since the lengths below read dimensions 0 and 1 and
            // the callers index with two subscripts.
            if (fromArray.Rank != 2)
            {
                CLog.Error("The fromArray rank={0} is not equal 2 in Copy({1}).", fromArray.Rank, nameForLog);
                return false;
            }
            if (toArray.Rank != 2)
            {
                CLog.Error("The toArray rank={0} is not equal 2 in Copy({1}).", toArray.Rank, nameForLog);
                return false;
            }
            fromLength1 = (uint)fromArray.GetLength(1);
            fromLength2 = (uint)fromArray.GetLength(0);
            toLength1 = (uint)toArray.GetLength(1);
            toLength2 = (uint)toArray.GetLength(0);
            // Index 0 is the start of any array, so an empty one passes with nothing to copy.
            if (fromIndex1 > 0 && fromIndex1 >= fromLength1)
            {
                CLog.Error("The fromIndex({0}) is greater than or equal fromArray 1 dimension length({1}) in Copy({2}).",
                    fromIndex1, fromLength1, nameForLog);
                return false;
            }
            if (fromIndex2 > 0 && fromIndex2 >= fromLength2)
            {
                CLog.Error("The fromIndex({0}) is greater than or equal fromArray 2 dimension length({1}) in Copy({2}).",
                    fromIndex2, fromLength2, nameForLog);
                return false;
            }
            if (toIndex1 > 0 && toIndex1 >= toLength1)
            {
                CLog.Error("The toIndex({0}) is greater than or equal toArray 1 dimension length({1}) in Copy({2}).",
                    toIndex1, toLength1, nameForLog);
                return false;
            }
            if (toIndex2 > 0 && toIndex2 >= toLength2)
            {
                CLog.Error("The toIndex({0}) is greater than or equal toArray 2 dimension length({1}) in Copy({2}).",
                    toIndex2, toLength2, nameForLog);
                return false;
            }
            // Each dimension is capped on its own; uint.MaxValue in one leaves that dimension
            // unbounded while the other may still be cut.
            if (length1 != uint.MaxValue)
            {
                fromLength1 = Math.Min(fromIndex1 + length1, fromLength1);
                toLength1 = Math.Min(toIndex1 + length1, toLength1);
            }
            if (length2 != uint.MaxValue)
            {
                fromLength2 = Math.Min(fromIndex2 + length2, fromLength2);
                toLength2 = Math.Min(toIndex2 + length2, toLength2);
            }
            return true;
        }

        /// <summary>
        /// 2 維陣列複製, 陣列類型需可轉換
        /// </summary>
        /// <typeparam name="TFrom">來源陣列索引型態</typeparam>
        /// <typeparam name="TTo">目的陣列索引型態</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="toArray">目的陣列</param>
        /// <param name="onConvert">轉換函式</param>
        /// <param name="defaultValue">轉換異常時的預設值</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <param name="length1">維度1複製長度</param>
        /// <param name="length2">維度2複製長度</param>
        /// <param name="fromIndex1">來源陣列維度1起始位置</param>
        /// <param name="fromIndex2">來源陣列維度2起始位置</param>
        /// <param name="toIndex1">目的陣列維度1起始位置</param>
        /// <param name="toIndex2">目的陣列維度2起始位置</param>
        /// <returns>bool</returns>
        public static bool Copy<TFrom, TTo>(
            this TFrom[,] fromArray, TTo[,] toArray,
            Converter<TFrom, TTo> onConvert, TTo defaultValue = default(TTo), string nameForLog = "",
            uint length1 = uint.MaxValue, uint length2 = uint.MaxValue,
            uint fromIndex1 = 0, uint fromIndex2 = 0, uint toIndex1 = 0, uint toIndex2 = 0
        )
        {
            // Rectangular converting copy; start positions are checked by CheckCopy2, and
            // conversion failures fall back to defaultValue as in the one-dimensional version.
            if (!CheckOnConvert(onConvert, nameForLog))
                return false;
            uint fromLength1 = 0, fromLength2 = 0, toLength1 = 0, toLength2 = 0;
            if (!CheckCopy2(fromArray, toArray, nameForLog, length1, length2,
                fromIndex1, fromIndex2, toIndex1, toIndex2, ref fromLength1, ref fromLength2, ref toLength1, ref toLength2
            ))
                return false;
            // The outer loop walks the first subscript (index 2) of both arrays in step; for
            // example a [3,4] source into a [2,5] target with default arguments copies 2 rows of 4
            // elements, the top-left 2×4 block.
            while (fromIndex2 < fromLength2 && toIndex2 < toLength2)
            {
                // Column cursors restart from fromIndex1 and toIndex1 on every row, so each row
                // copies the same column range.
                for (uint i = fromIndex1, j = toIndex1; i < fromLength1 && j < toLength1; ++i, ++j)
                {
                    try { toArray[toIndex2, j] = onConvert(fromArray[fromIndex2, i]); }
                    catch (Exception ex)
                    {
                        // A failed conversion writes defaultValue and logs both subscripts; the
                        // copy goes on and still returns true.
                        toArray[toIndex2, j] = defaultValue;
                        CLog.Error("Copy [{0}, {1}]({2}) to {3}[{4}, {5}] failed in Copy({6}).", ex,
                            fromIndex2, i, fromArray[fromIndex2, i], toArray.GetType(), toIndex2, j, nameForLog);
                    }
                }
                ++fromIndex2;
                ++toIndex2;
            }
            return true;
        }

        /// <summary>
        /// 2 維陣列複製, 陣列類型相同
        /// </summary>
        /// <typeparam name="TValue">陣列類型</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="toArray">目的陣列</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <param name="length1">維度1複製長度</param>
        /// <param name="length2">維度2複製長度</param>
        /// <param name="fromIndex1">來源陣列維度1起始位置</param>
        /// <param name="fromIndex2">來源陣列維度2起始位置</param>
        /// <param name="toIndex1">目的陣列維度1起始位置</param>
        /// <param name="toIndex2">目的陣列維度2起始位置</param>
        /// <returns>bool</returns>
        public static bool Copy<TValue>(
            this TValue[,] fromArray, TValue[,] toArray, string nameForLog = "",
            uint length1 = uint.MaxValue, uint length2 = uint.MaxValue,
            uint fromIndex1 = 0, uint fromIndex2 = 0, uint toIndex1 = 0, uint toIndex2 = 0
        )
        {
            // Same row-by-row walk as the converting version, but with direct assignment and no
            // per-element exception handling.
            uint fromLength1 = 0, fromLength2 = 0, toLength1 = 0, toLength2 = 0;
            if (!CheckCopy2(fromArray, toArray, nameForLog, length1, length2,
                fromIndex1, fromIndex2, toIndex1, toIndex2, ref fromLength1, ref fromLength2, ref toLength1, ref toLength2
            ))
                return false;
            while (fromIndex2 < fromLength2 && toIndex2 < toLength2)
            {
                for (uint i = fromIndex1, j = toIndex1; i < fromLength1 && j < toLength1; ++i, ++j)
                    toArray[toIndex2, j] = fromArray[fromIndex2, i];
                ++fromIndex2;
                ++toIndex2;
            }
            return true;
        }

        /// <summary>
        /// 2 維陣列複製, 陣列類型需可轉換
        /// </summary>
        /// <typeparam name="TTo">目的陣列索引型態</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="toArray">目的陣列</param>
        /// <param name="onConvert">轉換函式</param>
        /// <param name="defaultValue">轉換異常時的預設值</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <param name="length1">維度1複製長度</param>
        /// <param name="length2">維度2複製長度</param>
        /// <param name="fromIndex1">來源陣列維度1起始位置</param>
        /// <param name="fromIndex2">來源陣列維度2起始位置</param>
        /// <param name="toIndex1">目的陣列維度1起始位置</param>
        /// <param name="toIndex2">目的陣列維度2起始位置</param>
        /// <returns>bool</returns>
        public static bool Copy<TTo>(
            this Array fromArray, TTo[,] toArray,
            Converter<object, TTo> onConvert, TTo defaultValue = default(TTo), string nameForLog = "",
            uint length1 = uint.MaxValue, uint length2 = uint.MaxValue,
            uint fromIndex1 = 0, uint fromIndex2 = 0, uint toIndex1 = 0, uint toIndex2 = 0
        )
        {
            // Untyped source converted into a typed rectangular target; CheckCopy2 enforces rank
            // two on the source, which the two-index GetValue below needs.
            if (!CheckOnConvert(onConvert, nameForLog))
                return false;
            uint fromLength1 = 0, fromLength2 = 0, toLength1 = 0, toLength2 = 0;
            if (!CheckCopy2(fromArray, toArray, nameForLog, length1, length2,
                fromIndex1, fromIndex2, toIndex1, toIndex2, ref fromLength1, ref fromLength2, ref toLength1, ref toLength2
            ))
                return false;
            while (fromIndex2 < fromLength2 && toIndex2 < toLength2)
            {
                for (uint i = fromIndex1, j = toIndex1; i < fromLength1 && j < toLength1; ++i, ++j)
                {
                    // Each value is read with GetValue(row, column) and boxed before onConvert
                    // sees it.
                    try { toArray[toIndex2, j] = onConvert(fromArray.GetValue(fromIndex2, i)); }
                    catch (Exception ex)
                    {
                        toArray[toIndex2, j] = defaultValue;
                        CLog.Error("Copy [{0}, {1}]({2}) to {3}[{4}, {5}] failed in Copy({6}).", ex,
                            fromIndex2, i, fromArray.GetValue(fromIndex2, i), toArray.GetType(), toIndex2, j, nameForLog);
                    }
                }
                ++fromIndex2;
                ++toIndex2;
            }
            return true;
        }

        /// <summary>
        /// Validation for jagged copies, covering only the outer arrays: both must be rank one, and
        /// index 2 and length 2 bound the rows. The column start and length (index 1, length 1) are
        /// checked later, row by row, by CheckCopy1 inside the one-dimensional Copy. For example, 4
        /// source rows into 6 target rows with fromIndex2 1, toIndex2 0 and length2 2 give
        /// fromLength2 3 and toLength2 2.
        /// </summary>
        static bool CheckCopy2X(Array fromArray, Array toArray, string nameForLog,
            uint length2, uint fromIndex2, uint toIndex2, ref uint fromLength2, ref uint toLength2
        )
        {
            if (fromArray == null || toArray == null)
            {
                CLog.Error("Invalid fromArray={0}, toArray={1}, in Copy({2}).", fromArray, toArray, nameForLog);
                return false;
            }
            // The typed jagged overloads always pass rank-one arrays; this check matters for the
            // overload whose source is a plain Array.
            if (fromArray.Rank != 1)
            {
                CLog.Error("The fromArray rank={0} is not equal 1 in Copy({1}).", fromArray.Rank, nameForLog);
                return false;
            }
            if (toArray.Rank != 1)
            {
                CLog.Error("The toArray rank={0} is not equal 1 in Copy({1}).", toArray.Rank, nameForLog);
                return false;
            }
            fromLength2 = (uint)fromArray.Length;
            toLength2 = (uint)toArray.Length;
            // Index 0 is the start of any array, so an empty one passes with nothing to copy.
            if (fromIndex2 > 0 && fromIndex2 >= fromLength2)
            {
                CLog.Error("The fromIndex({0}) is greater than or equal fromArray 2 dimension length({1}) in Copy({2}).",
                    fromIndex2, fromLength2, nameForLog);
                return false;
            }
            if (toIndex2 > 0 && toIndex2 >= toLength2)
            {
                CLog.Error("The toIndex({0}) is greater than or equal toArray 2 dimension length({1}) in Copy({2}).",
                    toIndex2, toLength2, nameForLog);
                return false;
            }
            if (length2 != uint.MaxValue)
            {
                fromLength2 = Math.Min(fromIndex2 + length2, fromLength2);
                toLength2 = Math.Min(toIndex2 + length2, toLength2);
            }
            return true;
        }

        /// <summary>
        /// 2 維陣列複製, 陣列類型需可轉換
        /// </summary>
        /// <typeparam name="TFrom">來源陣列索引型態</typeparam>
        /// <typeparam name="TTo">目的陣列索引型態</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="toArray">目的陣列</param>
        /// <param name="onConvert">轉換函式</param>
        /// <param name="defaultValue">轉換異常時的預設值</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <param name="length1">維度1複製長度</param>
        /// <param name="length2">維度2複製長度</param>
        /// <param name="fromIndex1">來源陣列維度1起始位置</param>
        /// <param name="fromIndex2">來源陣列維度2起始位置</param>
        /// <param name="toIndex1">目的陣列維度1起始位置</param>
        /// <param name="toIndex2">目的陣列維度2起始位置</param>
        /// <returns>bool</returns>
        public static bool Copy<TFrom, TTo>(
            this TFrom[][] fromArray, TTo[][] toArray,
            Converter<TFrom, TTo> onConvert, TTo defaultValue = default(TTo), string nameForLog = "",
            uint length1 = uint.MaxValue, uint length2 = uint.MaxValue,
            uint fromIndex1 = 0, uint fromIndex2 = 0, uint toIndex1 = 0, uint toIndex2 = 0
        )
        {
            // Jagged converting copy: the outer arrays are checked once, then each pair of rows
            // goes to the one-dimensional converting Copy with the same column length and starts.
            if (!CheckOnConvert(onConvert, nameForLog))
                return false;
            uint fromLength2 = 0, toLength2 = 0;
            if (!CheckCopy2X(fromArray, toArray, nameForLog, length2,
                fromIndex2, toIndex2, ref fromLength2, ref toLength2
            ))
                return false;
            // Row cursors advance together, so source row fromIndex2 + k lands in target row
            // toIndex2 + k.
            while (fromIndex2 < fromLength2 && toIndex2 < toLength2)
            {
                var f = fromArray[fromIndex2];
                var t = toArray[toIndex2];
                // Rows that are null on either side are skipped without a log entry, and the row
                // cursors still advance.
                if (f != null && t != null)
                {
                    // A row that fails its own checks stops the whole copy with false, leaving
                    // earlier rows already written. For example, with source rows of lengths 3, 0
                    // and 5 and fromIndex1 2, row 0 is copied, row 1 fails because 2 is past its
                    // length of 0, and row 2 is never reached.
                    if (!Copy(f, t, onConvert, defaultValue, nameForLog, length1, fromIndex1, toIndex1))
                        return false;
                }
                ++fromIndex2;
                ++toIndex2;
            }
            return true;
        }

        /// <summary>
        /// 2 維陣列複製, 陣列類型相同
        /// </summary>
        /// <typeparam name="TValue">陣列類型</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="toArray">目的陣列</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <param name="length1">維度1複製長度</param>
        /// <param name="length2">維度2複製長度</param>
        /// <param name="fromIndex1">來源陣列維度1起始位置</param>
        /// <param name="fromIndex2">來源陣列維度2起始位置</param>
        /// <param name="toIndex1">目的陣列維度1起始位置</param>
        /// <param name="toIndex2">目的陣列維度2起始位置</param>
        /// <returns>bool</returns>
        public static bool Copy<TValue>(
            this TValue[][] fromArray, TValue[][] toArray, string nameForLog = "",
            uint length1 = uint.MaxValue, uint length2 = uint.MaxValue,
            uint fromIndex1 = 0, uint fromIndex2 = 0, uint toIndex1 = 0, uint toIndex2 = 0
        )
        {
            // Same-type jagged copy; each row pair goes to the one-dimensional same-type Copy, so
            // elements are copied into the existing target rows and the row arrays themselves are
            // not shared.
            uint fromLength2 = 0, toLength2 = 0;
            if (!CheckCopy2X(fromArray, toArray, nameForLog, length2,
                fromIndex2, toIndex2, ref fromLength2, ref toLength2
            ))
                return false;
            while (fromIndex2 < fromLength2 && toIndex2 < toLength2)
            {
                var f = fromArray[fromIndex2];
                var t = toArray[toIndex2];
                if (f != null && t != null)
                {
                    // As with the converting version, the first row that fails validation ends the
                    // copy with false.
                    if (!Copy(f, t, nameForLog, length1, fromIndex1, toIndex1))
                        return false;
                }
                ++fromIndex2;
                ++toIndex2;
            }
            return true;
        }

        /// <summary>
        /// 2 維陣列複製, 陣列類型需可轉換
        /// </summary>
        /// <typeparam name="TTo">目的陣列索引型態</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="toArray">目的陣列</param>
        /// <param name="onConvert">轉換函式</param>
        /// <param name="defaultValue">轉換異常時的預設值</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <param name="length1">維度1複製長度</param>
        /// <param name="length2">維度2複製長度</param>
        /// <param name="fromIndex1">來源陣列維度1起始位置</param>
        /// <param name="fromIndex2">來源陣列維度2起始位置</param>
        /// <param name="toIndex1">目的陣列維度1起始位置</param>
        /// <param name="toIndex2">目的陣列維度2起始位置</param>
        /// <returns>bool</returns>
        public static bool Copy<TTo>(
            this Array fromArray, TTo[][] toArray,
            Converter<object, TTo> onConvert, TTo defaultValue = default(TTo), string nameForLog = "",
            uint length1 = uint.MaxValue, uint length2 = uint.MaxValue,
            uint fromIndex1 = 0, uint fromIndex2 = 0, uint toIndex1 = 0, uint toIndex2 = 0
        )
        {
            // Untyped source into a typed jagged target; CheckCopy2X requires the source to be
            // rank one.
            if (!CheckOnConvert(onConvert, nameForLog))
                return false;
            uint fromLength2 = 0, toLength2 = 0;
            if (!CheckCopy2X(fromArray, toArray, nameForLog, length2,
                fromIndex2, toIndex2, ref fromLength2, ref toLength2
            ))
                return false;
            while (fromIndex2 < fromLength2 && toIndex2 < toLength2)
            {
                // The as cast yields null for an element that is not an array, and such rows are
                // skipped just like null ones.
                var f = fromArray.GetValue(fromIndex2) as Array;
                var t = toArray[toIndex2];
                if (f != null && t != null)
                {
                    // Each row goes to the Array-source one-dimensional converting Copy, which
                    // reads its elements with GetValue.
                    if (!Copy(f, t, onConvert, defaultValue, nameForLog, length1, fromIndex1, toIndex1))
                        return false;
                }
                ++fromIndex2;
                ++toIndex2;
            }
            return true;
        }

        /// <summary>
        /// 1 維陣列類型轉換
        /// </summary>
        /// <typeparam name="TFrom">來源陣列索引型態</typeparam>
        /// <typeparam name="TTo">目的陣列索引型態</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="onConvert">轉換函式</param>
        /// <param name="defaultValue">轉換異常時的預設值</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <returns>TTo[]</returns>
        public static TTo[] ToArray1<TFrom, TTo>(
            this TFrom[] fromArray,
            Converter<TFrom, TTo> onConvert, TTo defaultValue = default(TTo), string nameForLog = ""
        )
        {
            // A null input gives null rather than an empty array, so callers can tell the two
            // apart.
            if (fromArray == null)
                return null;
            // The target has the source's length and Copy runs with default bounds, so every
            // element is converted.
            TTo[] toArray = new TTo[fromArray.Length];
            // With non-null arrays and zero starts CheckCopy1 cannot fail, so null comes back only
            // when onConvert is null; elements whose conversion threw hold defaultValue.
            if (Copy(fromArray, toArray, onConvert, defaultValue, nameForLog))
                return toArray;
            return null;
        }

        /// <summary>
        /// 1 維陣列類型轉換
        /// </summary>
        /// <typeparam name="TValue">陣列類型</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <returns>TValue[]</returns>
        public static TValue[] ToArray1<TValue>(this TValue[] fromArray)
        {
            if (fromArray == null)
                return null;
            // The result is a new array with the same elements; for reference types the objects
            // themselves are shared, not cloned.
            TValue[] toArray = new TValue[fromArray.Length];
            // The call goes to the same-type generic Copy, which cannot fail for two non-null
            // arrays with zero starts.
            if (Copy(fromArray, toArray))
                return toArray;
            return null;
        }

        /// <summary>
        /// 1 維陣列類型轉換
        /// </summary>
        /// <typeparam name="TTo">目的陣列索引型態</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="onConvert">轉換函式</param>
        /// <param name="defaultValue">轉換異常時的預設值</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <returns>TTo[]</returns>
        public static TTo[] ToArray1<TTo>(
            this Array fromArray,
            Converter<object, TTo> onConvert, TTo defaultValue = default(TTo), string nameForLog = ""
        )
        {
            // The target length is fromArray.Length, and the Array-source converting Copy reads
            // each element by a single index with GetValue.
            if (fromArray == null)
                return null;
            TTo[] toArray = new TTo[fromArray.Length];
            if (Copy(fromArray, toArray, onConvert, defaultValue, nameForLog))
                return toArray;
            return null;
        }

        /// <summary>
        /// 2 維陣列類型轉換
        /// </summary>
        /// <typeparam name="TFrom">來源陣列索引型態</typeparam>
        /// <typeparam name="TTo">目的陣列索引型態</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="onConvert">轉換函式</param>
        /// <param name="defaultValue">轉換異常時的預設值</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <returns>TTo[,]</returns>
        public static TTo[,] ToArray2<TFrom, TTo>(
            this TFrom[,] fromArray,
            Converter<TFrom, TTo> onConvert, TTo defaultValue = default(TTo), string nameForLog = ""
        )
        {
            if (fromArray == null)
                return null;
            // The target keeps both dimensions of the source, GetLength(0) by GetLength(1), so the
            // default bounds in Copy cover every element.
            TTo[,] toArray = new TTo[fromArray.GetLength(0), fromArray.GetLength(1)];
            // CheckCopy2 accepts two rank-two arrays of equal shape with zero starts, so null
            // comes back here only for a null onConvert.
            if (Copy(fromArray, toArray, onConvert, defaultValue, nameForLog))
                return toArray;
            return null;
        }

        /// <summary>
        /// 2 維陣列類型轉換
        /// </summary>
        /// <typeparam name="TValue">陣列類型</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <returns>TValue[,]</returns>
        public static TValue[,] ToArray2<TValue>(this TValue[,] fromArray)
        {
            if (fromArray == null)
                return null;
            // Same-shape copy of a rectangular array; element values or references are copied, not
            // the objects they point to.
            TValue[,] toArray = new TValue[fromArray.GetLength(0), fromArray.GetLength(1)];
            if (Copy(fromArray, toArray))
                return toArray;
            return null;
        }

        /// <summary>
        /// 2 維陣列類型轉換
        /// </summary>
        /// <typeparam name="TTo">目的陣列索引型態</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="onConvert">轉換函式</param>
        /// <param name="defaultValue">轉換異常時的預設值</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <returns>TTo[,]</returns>
        public static TTo[,] ToArray2<TTo>(
            this Array fromArray,
            Converter<object, TTo> onConvert, TTo defaultValue = default(TTo), string nameForLog = ""
        )
        {
            if (fromArray == null)
                return null;
            // GetLength(1) below needs a second dimension, so a source of any other rank is logged
            // and answered with null here instead of throwing.
            if (fromArray.Rank != 2)
            {
                CLog.Error("The fromArray rank={0} is not equal 2 in ToArray2({1}).", fromArray.Rank, nameForLog);
                return null;
            }
            TTo[,] toArray = new TTo[fromArray.GetLength(0), fromArray.GetLength(1)];
            if (Copy(fromArray, toArray, onConvert, defaultValue, nameForLog))
                return toArray;
            return null;
        }

        /// <summary>
        /// 2 維陣列(不規則)類型轉換
        /// </summary>
        /// <typeparam name="TFrom">來源陣列索引型態</typeparam>
        /// <typeparam name="TTo">目的陣列索引型態</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="onConvert">轉換函式</param>
        /// <param name="defaultValue">轉換異常時的預設值</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <returns>TTo[][]</returns>
        public static TTo[][] ToArray2X<TFrom, TTo>(
            this TFrom[][] fromArray,
            Converter<TFrom, TTo> onConvert, TTo defaultValue = default(TTo), string nameForLog = ""
        )
        {
            // Jagged conversion builds a target with the same outer length and a fresh row of the
            // same length for each non-null source row, then fills it through the jagged
            // converting Copy.
            if (fromArray == null)
                return null;
            TTo[][] toArray = new TTo[fromArray.Length][];
            for (int i = 0; i < fromArray.Length; ++i)
            {
                // Null source rows stay null in the target, and Copy passes over them because a
                // null row on either side is skipped.
                if (fromArray[i] != null)
                    toArray[i] = new TTo[fromArray[i].Length];
            }
            // Each target row matches its source row's length and the column start is zero, so no
            // row can fail CheckCopy1, and null comes back only for a null onConvert.
            if (Copy(fromArray, toArray, onConvert, defaultValue, nameForLog))
                return toArray;
            return null;
        }

        /// <summary>
        /// 2 維陣列(不規則)類型轉換
        /// </summary>
        /// <typeparam name="TValue">陣列類型</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <returns>TValue[][]</returns>
        public static TValue[][] ToArray2X<TValue>(this TValue[][] fromArray, string nameForLog = "")
        {
            // Same-type jagged clone: new outer and inner arrays are allocated, so changing a row
            // of the result leaves the source rows untouched, though reference-type elements are
            // shared.
            if (fromArray == null)
                return null;
            TValue[][] toArray = new TValue[fromArray.Length][];
            for (int i = 0; i < fromArray.Length; ++i)
            {
                if (fromArray[i] != null)
                    toArray[i] = new TValue[fromArray[i].Length];
            }
            // With TValue given explicitly, the only Copy that fits is the jagged same-type
            // overload, which copies elements row by row into the new rows.
            if (Copy<TValue>(fromArray, toArray, nameForLog))
                return toArray;
            return null;
        }

        /// <summary>
        /// 2 維陣列(不規則)類型轉換
        /// </summary>
        /// <typeparam name="TTo">目的陣列索引型態</typeparam>
        /// <param name="fromArray">來源陣列</param>
        /// <param name="onConvert">轉換函式</param>
        /// <param name="defaultValue">轉換異常時的預設值</param>
        /// <param name="nameForLog">識別名稱</param>
        /// <returns>TTo[][]</returns>
        public static TTo[][] ToArray2X<TTo>(
            this Array fromArray,
            Converter<object, TTo> onConvert, TTo defaultValue = default(TTo), string nameForLog = ""
        )
        {
            if (fromArray == null)
                return null;
            // The outer length comes from fromArray.Length; each element read by GetValue that is
            // an array gets a new row of its length, and any other element leaves a null row.
            TTo[][] toArray = new TTo[fromArray.Length][];
            for (int i = 0; i < fromArray.Length; ++i)
            {
                var fromArray2 = fromArray.GetValue(i) as Array;
                if (fromArray2 != null)
                    toArray[i] = new TTo[fromArray2.Length];
            }
            // The call goes to the Array-source jagged Copy, which reads each row again with
            // GetValue and skips the null rows.
            if (Copy(fromArray, toArray, onConvert, defaultValue, nameForLog))
                return toArray;
            return null;
        }
    }
}
