/*
 * Static extension helpers that wrap conversion, reflection and cloning calls so that a failure
 * ends in a CLog entry and a fallback value instead of an exception. Each group works the same
 * way. A private lookup checks its inputs and resolves a FieldInfo, PropertyInfo, MethodInfo,
 * Assembly or Type against the object's runtime type or a loaded file, returning null on failure.
 * The public getters, setters, invokers and factories call that lookup, then do the real read,
 * write, call or construction inside a try block. Callers get defaultValue, null or false for
 * empty input, a failed lookup or a thrown exception, so a result equal to the default does not by
 * itself prove failure.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace SystemCore
{
    /// <summary>
    /// 一般小幫手。
    /// </summary>
    public static class CObject
    {
        #region Value

        /// <summary>
        /// 指出物件是否為空或空字串。
        /// </summary>
        public static bool IsNullOrEmpty(this string value)
        {
            // Because extension methods compile to static calls, this works on a null string
            // reference and returns true instead of throwing.
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// 指出物件是否為空或全為空白字串。
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// 將物件轉應為值物件。
        /// </summary>
        /// <param name="value">指定欲轉型之物件。</param>
        /// <param name="onConvert">欲轉型函式。</param>
        /// <param name="defaultValue">若失敗則為給予之預設值。</param>
        /// <param name="nameForLog">指定欲記錄之名稱。</param>
        /// <returns>傳回轉換後或轉換失敗時之預設值。</returns>
        public static TValue ConvertTo<TValue>(this object value, Converter<Object, TValue> onConvert, TValue defaultValue = default(TValue), string nameForLog = "")
        {
            // A null value returns defaultValue without a log entry, while a null converter or a
            // throwing converter is logged, so missing input counts as an ordinary case.
            if (value == null)
            {
                return defaultValue;
            }
            if (onConvert == null)
            {
                CLog.Error("Invalid onConvert for {0} to {1} in ConvertTo({2}).", value, typeof(TValue), nameForLog);
                return defaultValue;
            }
            // Any exception from the converter is caught, e.g. with onConvert = v =>
            // int.Parse((string)v) and defaultValue -1, the value "12" yields 12 while "abc"
            // throws FormatException inside the delegate and yields -1 after a log entry.
            try
            {
                return onConvert(value);
            }
            catch (Exception e)
            {
                CLog.Error("Convert {0} to {1} failed in ConvertTo({2}).", e, value, typeof(TValue), nameForLog);
                return defaultValue;
            }
        }

        #endregion Value

        #region Field

        /// <summary>
        /// 讀取欄位訊息。
        /// </summary>
        /// <param name="fieldObject">指定擁有欄位之物件。</param>
        /// <param name="fieldName">指定欄位名稱。</param>
        /// <param name="functionName">指定函式名稱。</param>
        /// <returns>傳回欄位訊息或 null。</returns>
        private static FieldInfo GetFieldInfo<TObject>(TObject fieldObject, string fieldName, string functionName)
        {
            // Shared by the public field helpers; functionName only labels the log entry, so it
            // shows which public helper received the bad input.
            if (fieldObject == null || string.IsNullOrEmpty(fieldName))
            {
                CLog.Error("Invalid fieldObject={0}, fieldName={1} for {2}.", fieldObject, fieldName, functionName);
                return null;
            }
            try
            {
                // The lookup uses the object's runtime type, not TObject, so a field declared on a
                // derived class is found even through a base-typed variable. Type.GetField(string)
                // sees only public instance or static fields and returns null, without throwing or
                // logging, when no such field exists.
                return fieldObject.GetType().GetField(fieldName);
            }
            catch (Exception e)
            {
                CLog.Error("Get field failed by fieldObject={0}, fieldName={1}.", e, fieldObject, fieldName);
                return null;
            }
        }

        /// <summary>
        /// 讀取欄位訊息。
        /// </summary>
        /// <param name="fieldObject">指定擁有欄位之物件。</param>
        /// <param name="fieldName">指定欄位名稱。</param>
        /// <returns>傳回欄位訊息或 null。</returns>
        public static FieldInfo GetFieldInfo<TObject>(this TObject fieldObject, string fieldName)
        {
            // Passes its own name so the shared lookup's log entries name this helper.
            return GetFieldInfo(fieldObject, fieldName, "GetFieldInfo()");
        }

        /// <summary>
        /// 讀取欄位值。
        /// </summary>
        /// <param name="fieldObject">指定擁有欄位之物件。</param>
        /// <param name="fieldName">指定欄位名稱。</param>
        /// <param name="defaultValue">指定讀取失敗時之預設值。</param>
        /// <returns>傳回欄位值或預設值。</returns>
        public static TValue GetFieldValue<TObject, TValue>(this TObject fieldObject, string fieldName, TValue defaultValue = default(TValue))
        {
            // A missing field arrives here as null from the lookup and becomes defaultValue with
            // no log entry of its own.
            var fieldInfo = GetFieldInfo(fieldObject, fieldName, "GetFieldValue()");
            if (fieldInfo == null)
            {
                return defaultValue;
            }
            try
            {
                // The cast unboxes or downcasts the boxed field value, so for value types TValue
                // must match exactly: an int field read with TValue long throws
                // InvalidCastException, and a null field read with a value-type TValue throws
                // NullReferenceException; both are caught and give defaultValue.
                return (TValue)fieldInfo.GetValue(fieldObject);
            }
            catch (Exception e)
            {
                CLog.Error("Get field value failed by fieldObject={0}, fieldName={1} and return defaultValue={2}.", e, fieldObject, fieldName, defaultValue);
                return defaultValue;
            }
        }

        /// <summary>
        /// 讀取欄位值。
        /// </summary>
        /// <param name="fieldObject">指定擁有欄位之物件。</param>
        /// <param name="fieldName">指定欄位名稱。</param>
        /// <returns>傳回欄位值或 null。</returns>
        public static object GetFieldValue<TObject>(this TObject fieldObject, string fieldName)
        {
            var fieldInfo = GetFieldInfo(fieldObject, fieldName, "GetFieldValue()");
            if (fieldInfo == null)
            {
                return null;
            }
            try
            {
                // No cast is done here, so the boxed value is returned as is, and a field holding
                // null returns the same null as a failed lookup.
                return fieldInfo.GetValue(fieldObject);
            }
            catch (Exception e)
            {
                CLog.Error("Get field value failed by fieldObject={0}, fieldName={1} and return null.", e, fieldObject, fieldName);
                return null;
            }
        }

        /// <summary>
        /// 設定欄位值。
        /// </summary>
        /// <param name="fieldObject">指定擁有欄位之物件。</param>
        /// <param name="fieldName">指定欄位名稱。</param>
        /// <param name="fieldValue">指定欄位值。</param>
        /// <returns>傳回是否成功設定。</returns>
        public static bool SetFieldValue<TObject, TValue>(this TObject fieldObject, string fieldName, TValue fieldValue)
        {
            // A missing field returns false without a log entry here, since the lookup logs only
            // invalid input or a thrown exception.
            var fieldInfo = GetFieldInfo(fieldObject, fieldName, "SetFieldValue()");
            if (fieldInfo == null)
            {
                return false;
            }
            try
            {
                // A value whose type cannot be stored in the field makes SetValue throw
                // ArgumentException, which is caught and reported as false.
                fieldInfo.SetValue(fieldObject, fieldValue);
                return true;
            }
            catch (Exception e)
            {
                CLog.Error("Set field value ({0}) failed by fieldObject={1}, fieldName={2}.", e, fieldValue, fieldObject, fieldName);
                return false;
            }
        }

        #endregion Field

        #region Property

        /// <summary>
        /// 讀取屬性訊息。
        /// </summary>
        /// <param name="propertyObject">指定擁有屬性之物件。</param>
        /// <param name="propertyName">指定屬性名稱。</param>
        /// <param name="functionName">指定函式名稱。</param>
        /// <returns>傳回屬性訊息或 null。</returns>
        private static PropertyInfo GetPropertyInfo<TObject>(TObject propertyObject, string propertyName, string functionName)
        {
            // Same validation and logging scheme as the field lookup, applied to properties.
            if (propertyObject == null || string.IsNullOrEmpty(propertyName))
            {
                CLog.Error("Invalid propertyObject={0}, propertyName={1} for {2}.", propertyObject, propertyName, functionName);
                return null;
            }
            try
            {
                // GetProperty(string) searches public properties of the runtime type and throws
                // AmbiguousMatchException when several share the name, for example overloaded
                // indexers named Item; that case is logged and gives null, while a name matching
                // nothing gives null silently.
                return propertyObject.GetType().GetProperty(propertyName);
            }
            catch (Exception e)
            {
                CLog.Error("Get property failed by propertyObject={0}, propertyName={1}.", e, propertyObject, propertyName);
                return null;
            }
        }

        /// <summary>
        /// 讀取屬性訊息。
        /// </summary>
        /// <param name="propertyObject">指定擁有屬性之物件。</param>
        /// <param name="propertyName">指定屬性名稱。</param>
        /// <returns>傳回屬性訊息或 null。</returns>
        public static PropertyInfo GetPropertyInfo<TObject>(this TObject propertyObject, string propertyName)
        {
            return GetPropertyInfo(propertyObject, propertyName, "GetPropertyInfo()");
        }

        /// <summary>
        /// 讀取屬性值。
        /// </summary>
        /// <param name="propertyObject">指定擁有屬性之物件。</param>
        /// <param name="propertyName">指定屬性名稱。</param>
        /// <param name="defaultValue">指定讀取失敗時之預設值。</param>
        /// <param name="index">指定屬性之索引值。</param>
        /// <returns>傳回屬性值或預設值。</returns>
        public static TValue GetPropertyValue<TObject, TValue>(this TObject propertyObject, string propertyName, TValue defaultValue = default(TValue), object[] index = null)
        {
            // A missing property or an invalid input yields defaultValue, and the cast below
            // follows the same exact-type rule as GetFieldValue.
            var propertyInfo = GetPropertyInfo(propertyObject, propertyName, "GetPropertyValue()");
            if (propertyInfo == null)
            {
                return defaultValue;
            }
            try
            {
                // index goes straight to PropertyInfo.GetValue: leave it null for an ordinary
                // property, or give one element per indexer parameter, e.g. new object[] { 2 }
                // with the name Item reads list[2]. A wrong element count, a missing getter or a
                // getter that throws (wrapped in TargetInvocationException) all end in
                // defaultValue.
                return (TValue)propertyInfo.GetValue(propertyObject, index);
            }
            catch (Exception e)
            {
                CLog.Error("Get property value failed by propertyObject={0}, propertyName={1} and return defaultValue={2}, index={3}.", e, propertyObject, propertyName, defaultValue, index);
                return defaultValue;
            }
        }

        /// <summary>
        /// 讀取屬性值。
        /// </summary>
        /// <param name="propertyObject">指定擁有屬性之物件。</param>
        /// <param name="propertyName">指定屬性名稱。</param>
        /// <param name="index">指定屬性之索引值。</param>
        /// <returns>傳回屬性值或 null。</returns>
        public static object GetPropertyValue<TObject>(this TObject propertyObject, string propertyName, object[] index = null)
        {
            var propertyInfo = GetPropertyInfo(propertyObject, propertyName, "GetPropertyValue()");
            if (propertyInfo == null)
            {
                return null;
            }
            try
            {
                // Returns the boxed result without a cast; a property whose value is null cannot
                // be told apart from a failed lookup by the return value.
                return propertyInfo.GetValue(propertyObject, index);
            }
            catch (Exception e)
            {
                CLog.Error("Get property value failed by propertyObject={0}, propertyName={1}, index={2} and return null.", e, propertyObject, propertyName, index);
                return null;
            }
        }

        /// <summary>
        /// 設定屬性值。
        /// </summary>
        /// <param name="propertyObject">指定擁有屬性之物件。</param>
        /// <param name="propertyName">指定屬性名稱。</param>
        /// <param name="propertyValue">指定屬性值。</param>
        /// <param name="index">指定屬性之索引值。</param>
        /// <returns>傳回是否成功設定。</returns>
        public static bool SetPropertyValue<TObject, TValue>(this TObject propertyObject, string propertyName, TValue propertyValue, object[] index = null)
        {
            var propertyInfo = GetPropertyInfo(propertyObject, propertyName, "SetPropertyValue()");
            if (propertyInfo == null)
            {
                return false;
            }
            try
            {
                // SetValue needs a public setter: a get-only property makes it throw
                // ArgumentException, which, like a type mismatch or an exception from the setter,
                // gives false.
                propertyInfo.SetValue(propertyObject, propertyValue, index);
                return true;
            }
            catch (Exception e)
            {
                CLog.Error("Set property value ({0}) failed by propertyObject={1}, propertyName={2}, index={3}.", e, propertyValue, propertyObject, propertyName, index);
                return false;
            }
        }

        #endregion Property

        #region InvokeMethod

        /// <summary>
        /// 讀取方法訊息。
        /// </summary>
        /// <param name="methodObject">指定擁有方法之物件。</param>
        /// <param name="methodName">指定方法名稱。</param>
        /// <param name="functionName">指定函式名稱。</param>
        /// <param name="parameters">指定方法所需之參數物件。</param>
        /// <returns>傳回方法訊息或 null。</returns>
        private static MethodInfo GetMethodInfo<TObject>(this TObject methodObject, string methodName, string functionName, params object[] parameters)
        {
            // This overload is an extension as well, so inside this class a call whose third
            // argument is a string binds to it in normal form rather than to the public params
            // overload; functionName is used only in log messages.
            if (methodObject == null || string.IsNullOrEmpty(methodName))
            {
                CLog.Error("Invalid methodObject={0}, methodName={1} by parameters={2} for {3}.", methodObject, methodName, parameters, functionName);
                return null;
            }
            Type[] types = null;
            // With no arguments the lookup uses an empty Type array, which matches only a
            // parameterless overload; a null parameters array is later accepted by Invoke for such
            // a method.
            if (parameters == null || parameters.Length < 1)
            {
                types = new Type[] { };
            }
            else
            {
                try
                {
                    // Overloads are chosen by each argument's runtime type, e.g. arguments (1,
                    // "a") look for M(int, string). Type.GetTypeArray throws when an element is
                    // null, because a null has no type, so a call with a null argument cannot be
                    // resolved here and is logged and gives null.
                    types = Type.GetTypeArray(parameters);
                }
                catch (Exception e)
                {
                    CLog.Error("Invalid parameters={0} by methodObject={1}, methodName={2}.", e, parameters, methodObject, methodName);
                    return null;
                }
            }

            try
            {
                if (types == null)
                {
                    return methodObject.GetType().GetMethod(methodName);
                }
                // GetMethod with a type array returns null when no public method fits, so the
                // caller then sees null with no log entry from this method.
                return methodObject.GetType().GetMethod(methodName, types);
            }
            catch (Exception e)
            {
                CLog.Error("Invalid methodName={0}, parameters={1} by methodObject={2}.", e, methodName, parameters, methodObject);
                return null;
            }
        }

        /// <summary>
        /// 讀取方法訊息。
        /// </summary>
        /// <param name="methodObject">指定擁有方法之物件。</param>
        /// <param name="methodName">指定方法名稱。</param>
        /// <param name="parameters">指定方法所需之參數物件。</param>
        /// <returns>傳回方法訊息或 null。</returns>
        public static MethodInfo GetMethodInfo<TObject>(this TObject methodObject, string methodName, params object[] parameters)
        {
            // Binds to the private overload, with its own name as the label for log entries.
            return methodObject.GetMethodInfo(methodName, "GetMethodInfo()", parameters);
        }

        /// <summary>
        /// 呼叫方法執行。
        /// </summary>
        /// <param name="methodObject">指定擁有方法之物件。</param>
        /// <param name="methodName">指定方法名稱。</param>
        /// <param name="defaultValue">指定執行失敗時之預設值。</param>
        /// <param name="parameters">指定方法所需之參數物件。</param>
        /// <returns>傳回方法執行後之結果或預設值。</returns>
        public static TValue InvokeMethod<TObject, TValue>(this TObject methodObject, string methodName, TValue defaultValue = default(TValue), params object[] parameters)
        {
            // Because defaultValue comes before the params array, a caller with arguments must
            // pass it explicitly, e.g. obj.InvokeMethod("Add", 0, 2, 3) uses 0 as the fallback and
            // 2, 3 as the arguments.
            var methodInfo = methodObject.GetMethodInfo(methodName, "InvokeMethod()", parameters);
            if (methodInfo == null)
            {
                CLog.Error("Invalid method information by methodObject={0}, methodName={1}, parameters={2} and return defaultValue={3}.", methodObject, methodName, parameters, defaultValue);
                return defaultValue;
            }
            try
            {
                // Invoke wraps an exception thrown by the called method in
                // TargetInvocationException, caught below. A void method returns null, which casts
                // to null for a reference TValue but throws for a value-type TValue, so such a
                // call yields defaultValue after an error log.
                var result = (TValue)methodInfo.Invoke(methodObject, parameters);
                CLog.Verbose("Invoke method and get {0} by methodObject={1}, methodName={2}, parameters={3}.", result, methodObject, methodName, parameters);
                return result;
            }
            catch (Exception e)
            {
                CLog.Error("Invoke method failed by methodObject={0}, methodName={1}, parameters={2} and return defaultValue={3}.", e, methodObject, methodName, parameters, defaultValue);
                return defaultValue;
            }
        }

        /// <summary>
        /// 呼叫方法執行。
        /// </summary>
        /// <param name="methodObject">指定擁有方法之物件。</param>
        /// <param name="methodName">指定方法名稱。</param>
        /// <param name="parameters">指定方法所需之參數物件。</param>
        /// <returns>傳回方法執行後之結果或 null。</returns>
        public static object InvokeMethod<TObject>(this TObject methodObject, string methodName, params object[] parameters)
        {
            // A null result here can mean a void method, a method that returned null, or any
            // failure.
            var methodInfo = methodObject.GetMethodInfo(methodName, "InvokeMethod()", parameters);
            if (methodInfo == null)
            {
                CLog.Error("Invalid method information by methodObject={0}, methodName={1}, parameters={2} and return null.", methodObject, methodName, parameters);
                return null;
            }
            try
            {
                var result = methodInfo.Invoke(methodObject, parameters);
                CLog.Verbose("Invoke method and get {0} by methodObject={1}, methodName={2}, parameters={3}.", result, methodObject, methodName, parameters);
                return result;
            }
            catch (Exception e)
            {
                CLog.Error("Invoke method failed by methodObject={0}, methodName={1}, parameters={2} and return null.", e, methodObject, methodName, parameters);
                return null;
            }
        }

        #endregion InvokeMethod

        #region Clone

        /// <summary>
        /// 克隆物件。
        /// </summary>
        /// <param name="sourceObject">指定欲克隆之物件。</param>
        /// <param name="defaultValue">指定克隆失敗時之預設值。</param>
        /// <returns>傳回克隆後或預設之物件。</returns>
        public static TObject CloneObject<TObject>(this TObject sourceObject, TObject defaultValue = default(TObject))
        {
            // Only a null reference or an empty nullable takes this branch; other value types go
            // straight to serialization.
            if (sourceObject == null)
            {
                CLog.Error("Invalid sourceObject={0} and return defaultValue={1} for CloneObject().", sourceObject, defaultValue);
                return defaultValue;
            }
            using (var stream = new MemoryStream())
            {
                // The copy is rebuilt by BinaryFormatter from a memory buffer, so it is a deep
                // copy of the whole object graph, and every type in that graph must be
                // [Serializable] or implement ISerializable, or Serialize throws
                // SerializationException and defaultValue is returned. Fields marked
                // [NonSerialized] come back with their default values, and the Clone state is
                // visible to serialization callbacks through StreamingContext.
                var binaryFormatter = new BinaryFormatter(null, new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.Clone));
                try
                {
                    binaryFormatter.Serialize(stream, sourceObject);
                }
                catch (Exception e)
                {
                    CLog.Error("Serialize value={0} failed and return defaultValue={1}.", e, sourceObject, defaultValue);
                    return defaultValue;
                }
                try
                {
                    // Serialize leaves the position at the end of the written data; without
                    // rewinding, Deserialize would find nothing to read and throw.
                    stream.Position = 0;
                    return (TObject)binaryFormatter.Deserialize(stream);
                }
                catch (Exception e)
                {
                    CLog.Error("Deserialize value={0} failed and return defaultValue={1}.", e, sourceObject, defaultValue);
                    return defaultValue;
                }
            }
        }

        #endregion Clone

        #region Reflection

        /// <summary>
        /// 讀取組立件訊息。
        /// </summary>
        /// <param name="assemblyName">指定組立件名稱。</param>
        /// <param name="functionName">指定函式名稱。</param>
        /// <returns>傳回組立件訊息。</returns>
        private static Assembly GetAssembly(string assemblyName, string functionName)
        {
            // Shared by GetAssembly, GetTypes, GetType and CreateInstance; functionName names the
            // caller in log entries.
            if (string.IsNullOrEmpty(assemblyName))
            {
                CLog.Error("Invalid assemblyName={0} for {1}.", assemblyName, functionName);
                return null;
            }
            try
            {
                // assemblyName is treated as a file name or path, passed through CFile.GetFullPath
                // and loaded with Assembly.LoadFrom; a missing or invalid file makes LoadFrom
                // throw, which is logged and gives null.
                var assembly = Assembly.LoadFrom(CFile.GetFullPath(assemblyName));
                if (assembly == null)
                {
                    CLog.Error("Invalid assembly by assemblyName={0} for {1}.", assemblyName, functionName);
                    return null;
                }
                return assembly;
            }
            catch (Exception e)
            {
                CLog.Error("Invalid assemblyName={0} for {1}.", e, assemblyName, functionName);
                return null;
            }
        }

        /// <summary>
        /// 讀取組立件訊息。
        /// </summary>
        /// <param name="assemblyName">指定組立件名稱。</param>
        /// <returns>傳回組立件訊息。</returns>
        public static Assembly GetAssembly(string assemblyName)
        {
            return GetAssembly(assemblyName, "GetAssembly()");
        }

        /// <summary>
        /// 讀取組立件之型別集合。
        /// </summary>
        /// <param name="assemblyName">指定組立件名稱。</param>
        /// <returns>傳回型別集合。</returns>
        public static Type[] GetTypes(string assemblyName)
        {
            var assembly = GetAssembly(assemblyName, "GetTypes()");
            if (assembly == null)
            {
                return null;
            }
            try
            {
                // Assembly.GetTypes fails as a whole with ReflectionTypeLoadException when any
                // type cannot be loaded, for example because of a missing dependency, so one bad
                // type makes this return null rather than a partial array.
                return assembly.GetTypes();
            }
            catch (Exception e)
            {
                CLog.Error("Invalid assemblyName={0} for GetTypes().", e, assemblyName);
                return null;
            }
        }

        /// <summary>
        /// 讀取型別資訊。
        /// </summary>
        /// <param name="assemblyName">指定組立件名稱。</param>
        /// <param name="fullName">指定型別名稱(含命名空間)。</param>
        /// <param name="functionName">指定函式名稱。</param>
        /// <returns>傳回型別資訊或 null。</returns>
        private static Type GetType(string assemblyName, string fullName, string functionName)
        {
            // The name is checked before the assembly is loaded, so an empty fullName never
            // touches the file.
            if (string.IsNullOrEmpty(fullName))
            {
                CLog.Error("Invalid fullName={0} for {1}.", fullName, functionName);
                return null;
            }
            var assembly = GetAssembly(assemblyName, functionName);
            if (assembly == null)
            {
                return null;
            }
            try
            {
                // Assembly.GetType(string) returns null for an unknown name without throwing, so a
                // misspelled name gives null with no log entry; nested types are written with a
                // plus sign, e.g. "MyApp.Outer+Inner".
                return assembly.GetType(fullName);
            }
            catch (Exception e)
            {
                CLog.Error("Invalid assemblyName={0}, fullName={1} for {2}.", e, assemblyName, fullName, functionName);
                return null;
            }
        }

        /// <summary>
        /// 讀取型別資訊。
        /// </summary>
        /// <param name="assemblyName">指定組立件名稱。</param>
        /// <param name="fullName">指定型別名稱(含命名空間)。</param>
        /// <returns>傳回型別資訊或 null。</returns>
        public static Type GetType(string assemblyName, string fullName)
        {
            return GetType(assemblyName, fullName, "GetType()");
        }

        /// <summary>
        /// 建立型別物件實體。
        /// </summary>
        /// <typeparam name="TObject">指定欲取得之物件類型。</typeparam>
        /// <param name="type">指定型別資訊。</param>
        /// <param name="defaultValue">指定建立失敗時之預設物件。</param>
        /// <param name="parameters">指定型別之建構值。</param>
        /// <returns>傳回物件實體或 null。</returns>
        public static TObject CreateInstance<TObject>(Type type, TObject defaultValue = default(TObject), params object[] parameters)
        {
            // A null type returns defaultValue without a log entry.
            if (type == null)
            {
                return defaultValue;
            }
            try
            {
                // Activator.CreateInstance picks the public constructor matching the argument
                // types, and a null or empty parameters array picks the parameterless one. The
                // cast throws InvalidCastException when the new object is not a TObject, ending in
                // defaultValue. For a Nullable<T> type the call returns null, which is logged but
                // returned as is, not replaced by defaultValue.
                var result = (TObject)Activator.CreateInstance(type, parameters);
                if (result == null)
                {
                    CLog.Error("Create instance failed by type={0}, parameters={1} for CreateInstance().", type, parameters);
                }
                else
                {
                    CLog.Verbose("Create instance={0} by type={1}, parameters={2} for CreateInstance().", result, type, parameters);
                }
                return result;
            }
            catch (Exception e)
            {
                CLog.Error("Invalid type={0}, parameters={1} and return defaultValue={2} for CreateInstance().", e, type, parameters, defaultValue);
                return defaultValue;
            }
        }

        /// <summary>
        /// 建立型別物件實體。
        /// </summary>
        /// <param name="type">指定型別資訊。</param>
        /// <param name="parameters">指定型別之建構值。</param>
        /// <returns>傳回物件實體或 null。</returns>
        public static object CreateInstance(Type type, params object[] parameters)
        {
            if (type == null)
            {
                return null;
            }
            try
            {
                // No cast is applied, so any object that gets built is returned as object.
                var result = Activator.CreateInstance(type, parameters);
                if (result == null)
                {
                    CLog.Error("Create instance failed by type={0}, parameters={1} for CreateInstance().", type, parameters);
                }
                else
                {
                    CLog.Verbose("Create instance={0} by type={1}, parameters={2} for CreateInstance().", result, type, parameters);
                }
                return result;
            }
            catch (Exception e)
            {
                CLog.Error("Invalid type={0}, parameters={1} and return null for CreateInstance().", e, type, parameters);
                return null;
            }
        }

        /// <summary>
        /// 根據型別名稱建立型別物件實體。
        /// </summary>
        /// <typeparam name="TObject">指定於建立後欲轉換為之物件類型。</typeparam>
        /// <param name="assemblyName">指定組立件名稱。</param>
        /// <param name="fullName">指定型別名稱，含命名空間。</param>
        /// <param name="defaultValue">指定建立失敗時之預設物件。</param>
        /// <param name="parameters">指定型別之建構值。</param>
        /// <returns>傳回物件實體或 null。</returns>
        public static TObject CreateInstance<TObject>(string assemblyName, string fullName, TObject defaultValue = default(TObject), params object[] parameters)
        {
            // The type is resolved through LoadFrom on every call, and an unknown type name
            // returns defaultValue with no log entry from this method.
            var type = GetType(assemblyName, fullName, "CreateInstance()");
            if (type == null)
            {
                return defaultValue;
            }
            try
            {
                // Constructor choice and the cast behave as in the Type overload; an exception
                // thrown by the constructor arrives wrapped in TargetInvocationException and is
                // caught below.
                var result = (TObject)Activator.CreateInstance(type, parameters);
                if (result == null)
                {
                    CLog.Error("Create instance failed by assemblyName={0}, fullName={1}, parameters={2} for CreateInstance().", assemblyName, fullName, parameters);
                }
                else
                {
                    CLog.Verbose("Create instance={0} by assemblyName={1}, fullName={2}, parameters={3} for CreateInstance().", result, assemblyName, fullName, parameters);
                }
                return result;
            }
            catch (Exception e)
            {
                CLog.Error("Invalid assemblyName={0}, fullName={1}, parameters={2} and return defaultValue={3} for CreateInstance().", e, assemblyName, fullName, parameters, defaultValue);
                return defaultValue;
            }
        }

        /// <summary>
        /// 根據型別名稱建立型別物件實體。
        /// </summary>
        /// <param name="assemblyName">指定組立件名稱。</param>
        /// <param name="fullName">指定型別名稱，含命名空間。</param>
        /// <param name="parameters">指定型別之建構值。</param>
        /// <returns>傳回物件實體或 null。</returns>
        public static object CreateInstance(string assemblyName, string fullName, params object[] parameters)
        {
            // Returns whatever object was built, or null on any failure, without a cast.
            var type = GetType(assemblyName, fullName, "CreateInstance()");
            if (type == null)
            {
                return null;
            }
            try
            {
                var result = Activator.CreateInstance(type, parameters);
                if (result == null)
                {
                    CLog.Error("Create instance failed by assemblyName={0}, fullName={1}, parameters={2} for CreateInstance().", assemblyName, fullName, parameters);
                }
                else
                {
                    CLog.Verbose("Create instance={0} by assemblyName={1}, fullName={2}, parameters={3} for CreateInstance().", result, assemblyName, fullName, parameters);
                }
                return result;
            }
            catch (Exception e)
            {
                CLog.Error("Invalid assemblyName={0}, fullName={1}, parameters={2} and return null for CreateInstance().", e, assemblyName, fullName, parameters);
                return null;
            }
        }

        #endregion Reflection
    }
}
