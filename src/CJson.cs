/*
 * Converts Json.NET tokens into typed values and into one- or two-dimensional arrays, and moves
 * objects between JSON text and files. The conversion helpers accept a JToken or a plain object
 * and convert each element through a caller-supplied Converter or JToken.ToObject. Any slot whose
 * conversion throws gets defaultValue, so one bad element does not abort the whole result.
 * Serialize and Deserialize wrap JsonConvert, log successes at Verbose and failures at Error, and
 * return an empty string or default instead of throwing. Load reads text through CFile into
 * Deserialize; Save serializes first and writes only non-empty text through CFile.
 */
using System;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using SystemCore;

namespace SystemCore
{
    public static class CJson
    {
        #region Operations from JToken to other types object.

        /// <summary>
        /// Only a JToken is converted, through Json.NET's ToObject; any other object, including
        /// null, yields default(TValue) silently, and a failed conversion is logged and also yields
        /// default. nameForLog only labels the log entry.
        /// </summary>
        public static TValue JValueToValue<TValue>(object jValue, string nameForLog = "")
        {
            JToken jToken = jValue as JToken;
            if (jToken == null)
                return default(TValue);
            //----------------------------------------
            try
            {
                return jToken.ToObject<TValue>();
            }
            catch (Exception e)
            {
                CLog.Error("Convert {0} to {1} failed in JValueToValue({2}).", e, jValue, typeof(TValue), nameForLog);
                return default(TValue);
            }
        }

        /// <summary>
        /// Unlike the overload above, the raw object goes to onConvert unchanged, so the converter
        /// decides how to read it; null input returns defaultValue without logging, while a null
        /// converter is logged.
        /// </summary>
        public static TValue JValueToValue<TValue>(object jValue,
            Converter<object, TValue> onConvert, TValue defaultValue = default(TValue), string nameForLog = "")
        {
            if (jValue == null)
                return defaultValue;
            if (onConvert == null)
            {
                CLog.Error("Invalid onConvert for {0} to {1} in JValueToValue({2}).",
                    jValue, typeof(TValue), nameForLog);
                return defaultValue;
            }
            //----------------------------------------
            try
            {
                return onConvert(jValue);
            }
            catch (Exception e)
            {
                CLog.Error("Convert {0} to {1} failed in JValueToValue({2}).", e, jValue, typeof(TValue), nameForLog);
                return defaultValue;
            }
        }

        /// <summary>
        /// Each element is converted on its own, so the result always has jArray1.Count entries.
        /// For example, if the converter throws on the second of three elements, the result is
        /// {converted first, defaultValue, converted third}, and one error naming index 1 is
        /// logged.
        /// </summary>
        public static TValue[] JArrayToArray1<TValue>(this JArray jArray1,
            Converter<object, TValue> onConvert, TValue defaultValue = default(TValue), string nameForLog = "")
        {
            if (jArray1 == null)
                return null;
            if (onConvert == null)
            {
                CLog.Error("Invalid onConvert for {0} to {1} in JArrayToArray1({2}).",
                    jArray1, typeof(TValue), nameForLog);
                return null;
            }
            //----------------------------------------
            TValue[] array = new TValue[jArray1.Count];
            for (int x = 0; x < array.Length; ++x)
            {
                try
                {
                    array[x] = onConvert(jArray1[x]);
                }
                catch (Exception e)
                {
                    CLog.Error("Convert [{0}]({1}) to {2} failed in JArrayToArray1({3}).", e, x, jArray1[x], typeof(TValue), nameForLog);
                    array[x] = defaultValue;
                }
            }
            //----------------------------------------
            return array;
        }

        /// <summary>
        /// An object that is not a JArray becomes null through the cast, and the JArray overload
        /// then returns null without logging.
        /// </summary>
        public static TValue[] JArrayToArray1<TValue>(object jArray1,
            Converter<object, TValue> onConvert, TValue defaultValue = default(TValue), string nameForLog = "")
        {
            return JArrayToArray1<TValue>(jArray1 as JArray, onConvert, defaultValue, nameForLog);
        }

        /// <summary>
        /// Builds a rectangular array whose column count comes from the first row only. Rows longer
        /// than the first are cut, shorter rows are padded with defaultValue, and rows that are not
        /// arrays are filled entirely with defaultValue.
        /// </summary>
        public static TValue[,] JArrayToArray2<TValue>(this JArray jArray2,
            Converter<object, TValue> onConvert, TValue defaultValue = default(TValue), string nameForLog = "")
        {
            if (jArray2 == null)
                return null;
            if (onConvert == null)
            {
                CLog.Error("Invalid onConvert for {0} to {1} in JArrayToArray2({2}).",
                    jArray2, typeof(TValue), nameForLog);
                return null;
            }
            //----------------------------------------
            JArray firstJArray1 = jArray2.First as JArray;
            // An empty outer array, or one whose first element is not an array, returns null
            // rather than an empty array.
            if (firstJArray1 == null)
                return null;
            //----------------------------------------
            TValue[,] result = new TValue[jArray2.Count, firstJArray1.Count];
            for (int x = 0; x < jArray2.Count; ++x)
            {
                JArray jArray1 = jArray2[x] as JArray;
                if (jArray1 == null)
                {
                    for (int y = 0; y < firstJArray1.Count; ++y)
                        result[x, y] = defaultValue;
                }
                else
                {
                    // Example: [[1,2,3],[4],[5,6,7,8]] gives a 3 by 3 result; row 1 becomes {c(4),
                    // default, default}, and row 2 keeps 5, 6 and 7 while 8 is dropped.
                    for (int y = 0; y < jArray1.Count && y < firstJArray1.Count; ++y)
                    {
                        try
                        {
                            // jArray2[x][y] is the same token as jArray1[y]; each cell that throws
                            // gets defaultValue and its own log entry.
                            result[x, y] = onConvert(jArray2[x][y]);
                        }
                        catch (Exception e)
                        {
                            CLog.Error("Convert [{0}, {1}]({2}) to {3} failed in JArrayToArray2({4}).",
                                e, x, y, jArray2[x][y], typeof(TValue), nameForLog);
                            result[x, y] = defaultValue;
                        }
                    }
                    // Pads the rest of a short row; when the row is at least as long as the first,
                    // the start index is already past the end and nothing runs.
                    for (int y = jArray1.Count; y < firstJArray1.Count; ++y)
                        result[x, y] = defaultValue;
                }
            }
            return result;
        }

        public static TValue[,] JArrayToArray2<TValue>(object jArray2,
            Converter<object, TValue> onConvert, TValue defaultValue = default(TValue), string nameForLog = "")
        {
            return JArrayToArray2<TValue>(jArray2 as JArray, onConvert, defaultValue, nameForLog);
        }

        /// <summary>
        /// Builds a jagged array in which each row keeps its own length, converted through
        /// JArrayToArray1. A row that is not an array becomes a null entry, and an empty outer
        /// array gives an empty result, not null as in JArrayToArray2.
        /// </summary>
        public static TValue[][] JArray2Array2<TValue>(this JArray jArray2,
            Converter<object, TValue> onConvert, TValue defaultValue = default(TValue), string nameForLog = "")
        {
            if (jArray2 == null)
                return null;
            if (onConvert == null)
            {
                CLog.Error("Invalid onConvert for {0} to {1} in JArray2Array2({2}).",
                    jArray2, typeof(TValue), nameForLog);
                return null;
            }
            //----------------------------------------
            TValue[][] result = new TValue[jArray2.Count][];
            for (int x = 0; x < jArray2.Count; ++x)
            {
                result[x] = JArrayToArray1(jArray2[x] as JArray, onConvert, defaultValue, nameForLog);
            }
            return result;
        }

        public static TValue[][] JArray2Array2<TValue>(object jArray2,
            Converter<object, TValue> onConvert, TValue defaultValue = default(TValue), string nameForLog = "")
        {
            return JArray2Array2<TValue>(jArray2 as JArray, onConvert, defaultValue, nameForLog);
        }
        #endregion

        #region Operations from JsonObject to JSON text and from JSON text to JsonObject.

        /// <summary>
        /// Returns a new settings object on each call. The resolver writes property names in
        /// camelCase, and its member search is set to non-public instance members.
        /// </summary>
        public static JsonSerializerSettings GetPrivateMembersSettings()
        {
            //Created the settings for support the serialize and deserialize of non-public members.
            return new JsonSerializerSettings() { ContractResolver = new CamelCasePropertyNamesContractResolver()
            {
                DefaultMembersSearchFlags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance
            }};
        }

        /// <summary>
        /// A null or empty text is rejected before Json.NET is called; when settings is null, the
        /// JsonConvert overload without settings is used.
        /// </summary>
        public static JsonObject Deserialize<JsonObject>(string jsonValue, JsonSerializerSettings settings = null)
        {
            if (String.IsNullOrEmpty(jsonValue))
            {
                CLog.Error("Invalid jsonValue when JsonObject={0} for Deserialize().", typeof(JsonObject));
                return default(JsonObject);
            }
            //----------------------------------------
            string strCrlfInline = jsonValue.Contains("\n") ? String.Empty : "   ";
            // These two strings lay out the log text. Multi-line JSON starts on a new line after
            // "JsonValue is:", while single-line JSON stays on that line behind a three-space
            // indent, e.g. {"a":1} ends the entry as "\r\n   JsonValue is: {"a":1}.".
            string strCrlf = String.IsNullOrEmpty(strCrlfInline) ? "\r\n" : " ";
            //----------------------------------------
            try
            {
                // The result is compared with null below: the JSON text null parses to null and is
                // logged as an error, while a non-nullable value type never equals null and is
                // always logged at Verbose.
                JsonObject result = default(JsonObject);
                if (settings == null)
                    result = JsonConvert.DeserializeObject<JsonObject>(jsonValue);
                else
                    result = JsonConvert.DeserializeObject<JsonObject>(jsonValue, settings);
                //----------------------------------------
                if (result == null)
                    CLog.Error("Deserialize {0} object failed.\r\n{1}JsonValue is:{2}{3}.", typeof(JsonObject), strCrlfInline, strCrlf, jsonValue);
                else
                    CLog.Verbose("Deserialize {0} object.\r\n{1}JsonValue is:{2}{3}.", typeof(JsonObject), strCrlfInline, strCrlf, jsonValue);
                return result;
            }
            catch (Exception e)
            {
                // Parse and conversion errors from Json.NET end here, and the caller only sees
                // default(JsonObject).
                CLog.Error("Deserialize {0} object failed.\r\n{1}JsonValue is:{2}{3}.", e, typeof(JsonObject), strCrlfInline, strCrlf, jsonValue);
                return default(JsonObject);
            }
        }

        /// <summary>
        /// Returns String.Empty for a null object or any failure, which is how Save detects a
        /// failed call. Formatting defaults to None here but to Indented in Save.
        /// </summary>
        public static string Serialize<JsonObject>(JsonObject jsonObject, Formatting formatting = Formatting.None, JsonSerializerSettings settings = null)
        {
            if (jsonObject == null)
            {
                CLog.Error("Invalid jsonObject when JsonObject={0} for Serialize().", typeof(JsonObject));
                return String.Empty;
            }
            //----------------------------------------
            try
            {
                string jsonValue = String.Empty;
                if (settings == null)
                    jsonValue = JsonConvert.SerializeObject(jsonObject, formatting);
                else
                    jsonValue = JsonConvert.SerializeObject(jsonObject, formatting, settings);
                //----------------------------------------
                if (String.IsNullOrEmpty(jsonValue))
                    CLog.Error("Serialize {0} value failed by jsonObject={1}.", typeof(JsonObject), jsonObject);
                else
                {
                    // Same log layout as in Deserialize, chosen from the produced text.
                    string strCrlfInline = jsonValue.Contains("\n") ? String.Empty : "   ";
                    string strCrlf = String.IsNullOrEmpty(strCrlfInline) ? "\r\n" : " ";
                    CLog.Verbose("Serialize {0} value by jsonObject={1}.\r\n{2}Result is:{3}{4}.", typeof(JsonObject), jsonObject, strCrlfInline, strCrlf, jsonValue);
                }
                return jsonValue;
            }
            catch (Exception e)
            {
                CLog.Error("Serialize {0} value failed by jsonObject={1}.", e, typeof(JsonObject), jsonObject);
                return String.Empty;
            }
        }

        /// <summary>
        /// The name is resolved through CFile.GetFullPath before reading. A null text from
        /// CFile.ReadAllText returns default without a log entry here, while an empty text is
        /// logged as invalid.
        /// </summary>
        public static JsonObject Load<JsonObject>(string jsonFileName, JsonSerializerSettings settings = null)
        {
            if (String.IsNullOrEmpty(jsonFileName))
            {
                CLog.Error("Invalid jsonFileName when JsonObject={0} for Load().", typeof(JsonObject));
                return default(JsonObject);
            }
            jsonFileName = CFile.GetFullPath(jsonFileName);
            string jsonValue = CFile.ReadAllText(jsonFileName, null);
            if (jsonValue == null)
                return default(JsonObject);
            if (jsonValue == String.Empty)
            {
                CLog.Error("Load invalid jsonValue when JsonObject={0} by jsonFileName={1}.", typeof(JsonObject), jsonFileName);
                return default(JsonObject);
            }
            //----------------------------------------
            return Deserialize<JsonObject>(jsonValue, settings);
        }

        /// <summary>
        /// Checks the inputs and serializes first; CFile.WriteAllText is called only when
        /// serialization produced text, otherwise false is returned.
        /// </summary>
        public static bool Save<JsonObject>(string jsonFileName, JsonObject jsonObject, Formatting formatting = Formatting.Indented, JsonSerializerSettings settings = null)
        {
            if (String.IsNullOrEmpty(jsonFileName) || jsonObject == null)
            {
                CLog.Error("Invalid jsonFileName={0}, jsonObject={1} when JsonObject={2} for Save().", jsonFileName, jsonObject, typeof(JsonObject));
                return false;
            }
            //----------------------------------------
            string jsonValue = Serialize<JsonObject>(jsonObject, formatting, settings);
            if (String.IsNullOrEmpty(jsonValue))
                return false;
            //----------------------------------------
            return CFile.WriteAllText(jsonFileName, jsonValue, null);
        }
        #endregion
    }
}
