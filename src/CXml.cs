/*
 * Converts objects to and from XML text with XmlSerializer, and loads or saves them through CFile.
 * Load reads a file and passes the text to the generic Deserialize. Save calls Serialize, which
 * picks one of two InnerSerialize overloads depending on whether an encoding is given, then writes
 * the result with that same encoding. Failures are logged through CLog rather than thrown, and
 * come back as null, the default value, an empty string or false. Successful steps log the XML
 * text at verbose level.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace SystemCore
{
    public static class CXml
    {
        /// <summary>
        /// Returns null for a null type, empty text, or any exception while reading; otherwise it
        /// returns the serializer's result, logging an error when that result is null.
        /// </summary>
        public static object Deserialize(Type type, string xmlValue, bool ignoreNamespace = true)
        {
            if (type == null || string.IsNullOrEmpty(xmlValue))
            {
                // Here xmlValue is null or empty: null is printed as it is, and an empty string is
                // logged as dots.
                CLog.Error("Invalid type={0}, xmlValue={1} when ignoreNamespace={2} for Deserialize().", type, xmlValue == null ? xmlValue : "......", ignoreNamespace);
                return null;
            }

            // For single-line XML the message gets a three-space indent and the value follows on
            // the same line after a space; for XML with a newline there is no indent and the value
            // starts on its own line. Example: "<a/>" logs as "   XmlValue is: <a/>.".
            string strCrlfInline = xmlValue.Contains("\n") ? string.Empty : "   ";
            string strCrlf = string.IsNullOrEmpty(strCrlfInline) ? "\r\n" : " ";
            try
            {
                using (StringReader sr = new StringReader(xmlValue))
                {
                    using (System.Xml.XmlTextReader txtReader = new System.Xml.XmlTextReader(sr))
                    {
                        // With ignoreNamespace true the reader does not process namespaces, so
                        // xmlns declarations are read as ordinary attributes and names are not
                        // namespace-qualified.
                        txtReader.Namespaces = !ignoreNamespace;
                        // With no resolver, external entities and DTD references in the text are
                        // not resolved.
                        txtReader.XmlResolver = null;
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(type);
                        object ret = serializer.Deserialize(txtReader);
                        if (ret == null)
                        {
                            CLog.Error("Deserialize {0} object failed when ignoreNamespace={1}.\r\n{2}XmlValue is:{3}{4}.", type, ignoreNamespace, strCrlfInline, strCrlf, xmlValue);
                        }
                        else
                        {
                            CLog.Verbose("Deserialize {0} object when ignoreNamespace={1}.\r\n{2}XmlValue is:{3}{4}.", type, ignoreNamespace, strCrlfInline, strCrlf, xmlValue);
                        }
                        return ret;
                    }
                }
            }
            catch (Exception e)
            {
                CLog.Error("Deserialize {0} object failed when ignoreNamespace={1}.\r\n{2}XmlValue is:{3}{4}.", e, type, ignoreNamespace, strCrlfInline, strCrlf, xmlValue);
                return null;
            }
        }

        /// <summary>
        /// Follows the same path as the Type overload, but failures give default(XmlObject), which
        /// is null for reference types and zero-like for value types.
        /// </summary>
        public static XmlObject Deserialize<XmlObject>(string xmlValue, bool ignoreNamespace = true)
        {
            if (string.IsNullOrEmpty(xmlValue))
            {
                CLog.Error("Invalid xmlValue when XmlObject={0}, ignoreNamespace={1} for Deserialize().", typeof(XmlObject), ignoreNamespace);
                return default(XmlObject);
            }

            string strCrlfInline = xmlValue.Contains("\n") ? string.Empty : "   ";
            string strCrlf = string.IsNullOrEmpty(strCrlfInline) ? "\r\n" : " ";
            try
            {
                using (StringReader sr = new StringReader(xmlValue))
                {
                    using (System.Xml.XmlTextReader txtReader = new System.Xml.XmlTextReader(sr))
                    {
                        txtReader.Namespaces = !ignoreNamespace;
                        txtReader.XmlResolver = null;
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(XmlObject));
                        // If the serializer gives null and XmlObject is a value type, this cast
                        // throws, and the catch returns default.
                        XmlObject ret = (XmlObject)serializer.Deserialize(txtReader);
                        if (ret == null)
                        {
                            CLog.Error("Deserialize {0} object failed when ignoreNamespace={1}.\r\n{2}XmlValue is:{3}{4}.", typeof(XmlObject), ignoreNamespace, strCrlfInline, strCrlf, xmlValue);
                        }
                        else
                        {
                            CLog.Verbose("Deserialize {0} object when ignoreNamespace={1}.\r\n{2}XmlValue is:{3}{4}.", typeof(XmlObject), ignoreNamespace, strCrlfInline, strCrlf, xmlValue);
                        }
                        return ret;
                    }
                }
            }
            catch (Exception e)
            {
                CLog.Error("Deserialize {0} object failed when ignoreNamespace={1}.\r\n{2}XmlValue is:{3}{4}.", e, typeof(XmlObject), ignoreNamespace, strCrlfInline, strCrlf, xmlValue);
                return default(XmlObject);
            }
        }

        /// <summary>
        /// The StreamReader wraps the memory stream before anything is written; it reads only after
        /// the serializer has filled the stream and it has been rewound.
        /// </summary>
        static string InnerSerialize<XmlObject>(XmlObject xmlObject)
        {
            // For a value type this check never holds, so a value type is always serialized.
            if (xmlObject == null)
            {
                CLog.Error("Invalid xmlObject when XmlObject={0} for Serialize().", typeof(XmlObject));
                return string.Empty;
            }
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamReader sr = new StreamReader(ms))
                    {
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(XmlObject));
                        serializer.Serialize(ms, xmlObject);
                        // Without rewinding, the reader would start after the written bytes and
                        // ReadToEnd would return an empty string.
                        ms.Position = 0;
                        string str = sr.ReadToEnd();
                        if (string.IsNullOrEmpty(str))
                        {
                            CLog.Error("Serialize {0} value failed by xmlObject={1}.", typeof(XmlObject), xmlObject);
                        }
                        else
                        {
                            // Same single-line or multi-line log layout as in Deserialize.
                            string strCrlfInline = str.Contains("\n") ? string.Empty : "   ";
                            string strCrlf = string.IsNullOrEmpty(strCrlfInline) ? "\r\n" : " ";
                            CLog.Verbose("Serialize {0} value by xmlObject={1}.\r\n{2}Result is:{3}{4}.", typeof(XmlObject), xmlObject, strCrlfInline, strCrlf, str);
                        }
                        return str;
                    }
                }
            }
            catch (Exception e)
            {
                CLog.Error("Serialize {0} value failed by xmlObject={1}.", e, typeof(XmlObject), xmlObject);
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes with the given encoding and with indentation turned on. The same encoding is then
        /// used to read the buffer back into a string, without the byte order mark that the writer
        /// put at its start, so the bytes and the decoding agree.
        /// </summary>
        static string InnerSerialize<XmlObject>(XmlObject xmlObject, System.Text.Encoding encoding)
        {
            if (xmlObject == null || encoding == null)
            {
                CLog.Error("Invalid xmlObject={0}, encoding={1} when XmlObject={2} for Serialize().", xmlObject, encoding, typeof(XmlObject));
                return string.Empty;
            }
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
                    settings.Encoding = encoding;
                    // Indentation puts child elements on their own lines, so the result normally
                    // contains newlines and the verbose log uses the multi-line layout.
                    settings.Indent = true;
                    using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(ms, settings))
                    {
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(XmlObject));
                        serializer.Serialize(writer, xmlObject);
                        ms.Position = 0;
                        string str = new StreamReader(ms, settings.Encoding).ReadToEnd();
                        if (string.IsNullOrEmpty(str))
                        {
                            CLog.Error("Serialize {0} value failed by xmlObject={1}, encoding={2}.", typeof(XmlObject), xmlObject, encoding);
                        }
                        else
                        {
                            string strCrlfInline = str.Contains("\n") ? string.Empty : "   ";
                            string strCrlf = string.IsNullOrEmpty(strCrlfInline) ? "\r\n" : " ";
                            CLog.Verbose("Serialize {0} value by xmlObject={1}, encoding={2}.\r\n{3}Result is:{4}{5}.", typeof(XmlObject), xmlObject, encoding, strCrlfInline, strCrlf, str);
                        }
                        return str;
                    }
                }
            }
            catch (Exception e)
            {
                CLog.Error("Serialize {0} value failed by xmlObject={1}, encoding={2}.", e, typeof(XmlObject), xmlObject, encoding);
                return string.Empty;
            }
        }

        /// <summary>
        /// A null encoding selects the plain stream path; any other encoding selects the indented
        /// XmlWriter path.
        /// </summary>
        public static string Serialize<XmlObject>(XmlObject xmlObject, System.Text.Encoding encoding = null)
        {
            if (encoding == null)
            {
                return InnerSerialize<XmlObject>(xmlObject);
            }
            else
            {
                return InnerSerialize<XmlObject>(xmlObject, encoding);
            }
        }

        /// <summary>
        /// Returns default(XmlObject) for an empty name, a null read result or an empty file; only
        /// the empty name and the empty file are logged here.
        /// </summary>
        public static XmlObject Load<XmlObject>(string xmlFileName)
        {
            if (string.IsNullOrEmpty(xmlFileName))
            {
                CLog.Error("Invalid xmlFileName when XmlObject={0} for Load().", typeof(XmlObject));
                return default(XmlObject);
            }

            // Relative names are resolved through CFile before reading, so the error message shows
            // the full path.
            xmlFileName = CFile.GetFullPath(xmlFileName);
            string xmlValue = CFile.ReadAllText(xmlFileName);
            if (xmlValue == null)
            {
                return default(XmlObject);
            }
            else if (xmlValue == string.Empty)
            {
                CLog.Error("Load invalid xmlValue when XmlObject={0} by xmlFileName={1}.", typeof(XmlObject), xmlFileName);
                return default(XmlObject);
            }

            // Uses the default ignoreNamespace of true, so namespaces in the file are not
            // processed.
            return Deserialize<XmlObject>(xmlValue);
        }

        /// <summary>
        /// Returns false, without writing anything, when the name is empty, the object is null, or
        /// serialization gives an empty string. Otherwise the text is written in the same encoding,
        /// and the result of CFile.WriteAllText is returned.
        /// </summary>
        public static bool Save<XmlObject>(string xmlFileName, XmlObject xmlObject, System.Text.Encoding encoding = null)
        {
            // For a value type, xmlObject == null is never true.
            if (string.IsNullOrEmpty(xmlFileName) || xmlObject == null)
            {
                CLog.Error("Invalid xmlFileName={0}, xmlObject={1} when XmlObject={2} for Save().", xmlFileName, xmlObject, typeof(XmlObject));
                return false;
            }

            string str = Serialize(xmlObject, encoding);
            // The InnerSerialize overloads have already logged why the result is empty.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            // With a null encoding, null is also passed on to CFile.WriteAllText.
            return CFile.WriteAllText(xmlFileName, str, encoding);
        }
    }
}
