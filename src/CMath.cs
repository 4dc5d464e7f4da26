namespace SystemCore
{
    /// <summary>
    /// 數字理論類別
    /// </summary>
    public static class CMath
    {
        /// <summary>
        /// 交換兩個參考來源
        /// </summary>
        /// <param name="value1">來源1</param>
        /// <param name="value2">來源2</param>
        public static void Switch(ref sbyte value1, ref sbyte value2)
        {
            // The XOR swap needs two distinct variables. If the same variable is passed twice, the
            // first step sets it to 0 and it stays 0.
            value1 = (sbyte)(value1 ^ value2);
            // The cast back to sbyte is needed because C# widens the XOR of two sbyte values to
            // int. For example, 5 and 3 swap through 6: the steps give 6, then 5, then 3.
            value2 = (sbyte)(value2 ^ value1);
            value1 = (sbyte)(value1 ^ value2);
        }

        /// <summary>
        /// 交換兩個參考來源
        /// </summary>
        /// <param name="value1">來源1</param>
        /// <param name="value2">來源2</param>
        public static void Switch(ref byte value1, ref byte value2)
        {
            // Same XOR swap as the sbyte version. Passing the same variable twice zeroes it.
            value1 = (byte)(value1 ^ value2);
            value2 = (byte)(value2 ^ value1);
            value1 = (byte)(value1 ^ value2);
        }

        /// <summary>
        /// 交換兩個參考來源
        /// </summary>
        /// <param name="value1">來源1</param>
        /// <param name="value2">來源2</param>
        public static void Switch(ref short value1, ref short value2)
        {
            // The result of XOR on short is an int, so it is cast back. The swap holds for
            // negative values too, because the bits round-trip exactly.
            value1 = (short)(value1 ^ value2);
            value2 = (short)(value2 ^ value1);
            value1 = (short)(value1 ^ value2);
        }

        /// <summary>
        /// 交換兩個參考來源
        /// </summary>
        /// <param name="value1">來源1</param>
        /// <param name="value2">來源2</param>
        public static void Switch(ref ushort value1, ref ushort value2)
        {
            // XOR swap; the two arguments must be different variables.
            value1 = (ushort)(value1 ^ value2);
            value2 = (ushort)(value2 ^ value1);
            value1 = (ushort)(value1 ^ value2);
        }

        /// <summary>
        /// 交換兩個參考來源
        /// </summary>
        /// <param name="value1">來源1</param>
        /// <param name="value2">來源2</param>
        public static void Switch(ref int value1, ref int value2)
        {
            // XOR swap with no temporary. It never overflows, but aliasing one variable as both
            // arguments zeroes it.
            value1 = value1 ^ value2;
            value2 = value2 ^ value1;
            value1 = value1 ^ value2;
        }

        /// <summary>
        /// 交換兩個參考來源
        /// </summary>
        /// <param name="value1">來源1</param>
        /// <param name="value2">來源2</param>
        public static void Switch(ref uint value1, ref uint value2)
        {
            // XOR swap; the two arguments must be different variables.
            value1 = value1 ^ value2;
            value2 = value2 ^ value1;
            value1 = value1 ^ value2;
        }

        /// <summary>
        /// 交換兩個參考來源
        /// </summary>
        /// <param name="value1">來源1</param>
        /// <param name="value2">來源2</param>
        public static void Switch(ref long value1, ref long value2)
        {
            // XOR swap; the two arguments must be different variables.
            value1 = value1 ^ value2;
            value2 = value2 ^ value1;
            value1 = value1 ^ value2;
        }

        /// <summary>
        /// 交換兩個參考來源
        /// </summary>
        /// <param name="value1">來源1</param>
        /// <param name="value2">來源2</param>
        public static void Switch(ref ulong value1, ref ulong value2)
        {
            // XOR swap; the two arguments must be different variables.
            value1 = value1 ^ value2;
            value2 = value2 ^ value1;
            value1 = value1 ^ value2;
        }

        /// <summary>
        /// 交換兩個參考來源
        /// </summary>
        /// <param name="value1">來源1</param>
        /// <param name="value2">來源2</param>
        public static void Switch(ref float value1, ref float value2)
        {
            // XOR is not defined for floating-point types, so a temporary is used. This also keeps
            // NaN and -0.0 bit-exact.
            float temp = value1;

            value1 = value2;

            value2 = temp;
        }

        /// <summary>
        /// 交換兩個參考來源
        /// </summary>
        /// <param name="value1">來源1</param>
        /// <param name="value2">來源2</param>
        public static void Switch(ref double value1, ref double value2)
        {
            // A temporary is used because XOR is not defined for double.
            double temp = value1;

            value1 = value2;

            value2 = temp;
        }

        /// <summary>
        /// 交換兩個參考來源
        /// </summary>
        /// <param name="value1">來源1</param>
        /// <param name="value2">來源2</param>
        public static void Switch(ref decimal value1, ref decimal value2)
        {
            // A temporary is used because XOR is not defined for decimal.
            decimal temp = value1;

            value1 = value2;

            value2 = temp;
        }

        /// <summary>
        /// 判斷最小值與最大值是否有相反，是則互相交換
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public static void CheckMinMax(ref sbyte min, ref sbyte max)
        {
            // Equal bounds are left alone. This also avoids the XOR swap, which needs two distinct
            // variables.
            if (min > max)
            {
                Switch(ref min, ref max);
            }
        }

        /// <summary>
        /// 判斷最小值與最大值是否有相反，是則互相交換
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public static void CheckMinMax(ref byte min, ref byte max)
        {
            if (min > max)
            {
                Switch(ref min, ref max);
            }
        }

        /// <summary>
        /// 判斷最小值與最大值是否有相反，是則互相交換
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public static void CheckMinMax(ref short min, ref short max)
        {
            if (min > max)
            {
                Switch(ref min, ref max);
            }
        }

        /// <summary>
        /// 判斷最小值與最大值是否有相反，是則互相交換
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public static void CheckMinMax(ref ushort min, ref ushort max)
        {
            if (min > max)
            {
                Switch(ref min, ref max);
            }
        }

        /// <summary>
        /// 判斷最小值與最大值是否有相反，是則互相交換
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public static void CheckMinMax(ref int min, ref int max)
        {
            if (min > max)
            {
                Switch(ref min, ref max);
            }
        }

        /// <summary>
        /// 判斷最小值與最大值是否有相反，是則互相交換
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public static void CheckMinMax(ref uint min, ref uint max)
        {
            if (min > max)
            {
                Switch(ref min, ref max);
            }
        }

        /// <summary>
        /// 判斷最小值與最大值是否有相反，是則互相交換
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public static void CheckMinMax(ref long min, ref long max)
        {
            if (min > max)
            {
                Switch(ref min, ref max);
            }
        }

        /// <summary>
        /// 判斷最小值與最大值是否有相反，是則互相交換
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public static void CheckMinMax(ref ulong min, ref ulong max)
        {
            if (min > max)
            {
                Switch(ref min, ref max);
            }
        }

        /// <summary>
        /// 判斷最小值與最大值是否有相反，是則互相交換
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public static void CheckMinMax(ref float min, ref float max)
        {
            // Any comparison with NaN is false, so a NaN bound is never swapped.
            if (min > max)
            {
                Switch(ref min, ref max);
            }
        }

        /// <summary>
        /// 判斷最小值與最大值是否有相反，是則互相交換
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public static void CheckMinMax(ref double min, ref double max)
        {
            // Any comparison with NaN is false, so a NaN bound is never swapped.
            if (min > max)
            {
                Switch(ref min, ref max);
            }
        }

        /// <summary>
        /// 判斷最小值與最大值是否有相反，是則互相交換
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public static void CheckMinMax(ref decimal min, ref decimal max)
        {
            if (min > max)
            {
                Switch(ref min, ref max);
            }
        }

        /// <summary>
        /// 給定最小與最大限制的數值控制函數
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="value">待處理的數值</param>
        /// <param name="max">最大值</param>
        /// <returns>傳回按照最小與最大值限制的數值</returns>
        public static sbyte MinMax(sbyte min, sbyte value, sbyte max)
        {
            // Reversed bounds are put in order first. For example, MinMax(10, 50, 1) clamps to the
            // range 1..10 and returns 10.
            CheckMinMax(ref min, ref max);

            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// 給定最小與最大限制的數值控制函數
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="value">待處理的數值</param>
        /// <param name="max">最大值</param>
        /// <returns>傳回按照最小與最大值限制的數值</returns>
        public static byte MinMax(byte min, byte value, byte max)
        {
            CheckMinMax(ref min, ref max);

            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// 給定最小與最大限制的數值控制函數
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="value">待處理的數值</param>
        /// <param name="max">最大值</param>
        /// <returns>傳回按照最小與最大值限制的數值</returns>
        public static short MinMax(short min, short value, short max)
        {
            CheckMinMax(ref min, ref max);

            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// 給定最小與最大限制的數值控制函數
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="value">待處理的數值</param>
        /// <param name="max">最大值</param>
        /// <returns>傳回按照最小與最大值限制的數值</returns>
        public static ushort MinMax(ushort min, ushort value, ushort max)
        {
            CheckMinMax(ref min, ref max);

            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// 給定最小與最大限制的數值控制函數
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="value">待處理的數值</param>
        /// <param name="max">最大值</param>
        /// <returns>傳回按照最小與最大值限制的數值</returns>
        public static int MinMax(int min, int value, int max)
        {
            // Bounds are ordered first, so MinMax(10, 5, 1) returns 5 instead of rejecting the
            // range.
            CheckMinMax(ref min, ref max);

            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// 給定最小與最大限制的數值控制函數
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="value">待處理的數值</param>
        /// <param name="max">最大值</param>
        /// <returns>傳回按照最小與最大值限制的數值</returns>
        public static uint MinMax(uint min, uint value, uint max)
        {
            CheckMinMax(ref min, ref max);

            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// 給定最小與最大限制的數值控制函數
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="value">待處理的數值</param>
        /// <param name="max">最大值</param>
        /// <returns>傳回按照最小與最大值限制的數值</returns>
        public static long MinMax(long min, long value, long max)
        {
            CheckMinMax(ref min, ref max);

            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// 給定最小與最大限制的數值控制函數
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="value">待處理的數值</param>
        /// <param name="max">最大值</param>
        /// <returns>傳回按照最小與最大值限制的數值</returns>
        public static ulong MinMax(ulong min, ulong value, ulong max)
        {
            CheckMinMax(ref min, ref max);

            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// 給定最小與最大限制的數值控制函數
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="value">待處理的數值</param>
        /// <param name="max">最大值</param>
        /// <returns>傳回按照最小與最大值限制的數值</returns>
        public static float MinMax(float min, float value, float max)
        {
            // A NaN value fails both comparisons and is returned unchanged.
            CheckMinMax(ref min, ref max);

            // Values equal to a bound are returned as they are. Only values strictly outside the
            // range are replaced.
            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// 給定最小與最大限制的數值控制函數
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="value">待處理的數值</param>
        /// <param name="max">最大值</param>
        /// <returns>傳回按照最小與最大值限制的數值</returns>
        public static double MinMax(double min, double value, double max)
        {
            // A NaN value fails both comparisons and is returned unchanged.
            CheckMinMax(ref min, ref max);

            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// 給定最小與最大限制的數值控制函數
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="value">待處理的數值</param>
        /// <param name="max">最大值</param>
        /// <returns>傳回按照最小與最大值限制的數值</returns>
        public static decimal MinMax(decimal min, decimal value, decimal max)
        {
            CheckMinMax(ref min, ref max);

            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }

            return value;
        }
    }
}
