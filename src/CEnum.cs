/*
 * Wraps Enum lookups so that failures are logged and replaced, not thrown: the count falls back to
 * -1 and parsing falls back to the caller's default.
 */
using System;

namespace SystemCore
{
    public static class CEnum
    {
        /// Get enum count

        public static int GetEnumCount<TEnum>()
        {
            try
            {
                // Members that share a value are each counted, and a non-enum TEnum makes this
                // throw, giving -1.
                return Enum.GetNames(typeof(TEnum)).Length;
            }
            catch (Exception ex)
            {
                CLog.Error("Get enum({0}) count failed.", ex, typeof(TEnum));
                return -1;
            }
        }

        /// Get new enum value

        public static TEnum GetEnumValue<TEnum>(string name, TEnum defaultValue, bool ignoreCase = true)
        {
            try
            {
                // Numeric strings parse too, even undefined ones; a null or unknown name returns
                // defaultValue.
                return (TEnum)Enum.Parse(typeof(TEnum), name, ignoreCase);
            }
            catch (Exception ex)
            {
                CLog.Error("Get enum({0}) value failed by {1}.", ex, typeof(TEnum), name);
                return defaultValue;
            }
        }
    }
}
