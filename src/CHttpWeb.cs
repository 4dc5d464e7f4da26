/*
 * Sends one HTTP request and returns the reply body as a string, or an empty string when any step
 * fails. ProcessRequest creates the request, applies the timeout and headers, and writes a body
 * through PostRequest only when a parameter is given; otherwise the request keeps HttpWebRequest's
 * default GET method. ReadResponse then gets the response, reads its stream, and closes the stream
 * before the response. Each helper catches its own exceptions, logs them through CLog and returns
 * null, false or empty, so callers check results instead of catching. The generic ProcessRequest
 * turns an object into JSON text and forwards it to the string overload.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SystemCore
{
    // HTTP Web请求类.
    public static class CHttpWeb
    {
        /// <summary>
        /// Used by the string overload whenever postContentType is null or empty; the generic
        /// overload falls back to the JSON type instead.
        /// </summary>
        public const string DefaultPostContentType = "application/x-www-form-urlencoded";
        public const string DefaultPostContentTypeByJson = "application/json";

        /// <summary>
        /// Used whenever a caller passes no encoding, both to turn the post body into bytes and to
        /// decode the reply.
        /// </summary>
        public static Encoding DefaultEncoding {
            get { 
                return Encoding.UTF8;
            }
        }

        /// <summary>
        /// WebRequest.Create throws on a malformed URI and returns a non-HTTP request for other
        /// schemes such as file or ftp; the 'as' cast then yields null. Both cases end in a logged
        /// null.
        /// </summary>
        private static HttpWebRequest GetWebRequest(string requestUri)
        {
            HttpWebRequest webRequest = null;
            try {
                webRequest = WebRequest.Create(requestUri) as HttpWebRequest;
            }
            catch (Exception ex) {
                CLog.Error("Create HttpWebRequest failed by requestUri={0}.", ex, requestUri);
                return null;
            }
            if (webRequest == null) {
                CLog.Error("Create HttpWebRequest failed by requestUri={0}.", requestUri);
                return null;
            }

            CLog.Verbose("Create HttpWebRequest by requestUri={0}.", requestUri);
            return webRequest;
        }

        /// <summary>
        /// GetResponse sends the request and blocks until the reply or the timeout. A non-success
        /// HTTP status also arrives as a WebException, so every failure comes back as null.
        /// </summary>
        private static HttpWebResponse GetWebResponse(HttpWebRequest webRequest, string requestUri)
        {
            HttpWebResponse webResponse = null;
            try {
                webResponse = webRequest.GetResponse() as HttpWebResponse;
            }
            catch (Exception ex) {
                WebException webEx = ex as WebException;
                // The error reply of a non-success status is closed too, which frees its connection.
                if (webEx != null && webEx.Response != null) {
                    webEx.Response.Close();
                }
                // 如果不是超时才打印出错日志.
                if (webEx == null || webEx.Status != WebExceptionStatus.Timeout) {
                    CLog.Error("Get HttpWebResponse failed by requestUri={0}.", ex, requestUri);
                }
                return null;
            }
            if (webResponse == null) {
                CLog.Error("Get HttpWebResponse failed by requestUri={0}.", requestUri);
                return null;
            }

            CLog.Verbose("Get HttpWebResponse by requestUri={0}.", requestUri);
            return webResponse;
        }

        /// <summary>
        /// Errors while closing are logged and swallowed so that cleanup never throws into
        /// ProcessRequest.
        /// </summary>
        private static void CloseWebResponse(HttpWebResponse webResponse, string requestUri)
        {
            try {
                webResponse.Close();
                CLog.Verbose("Close HttpWebResponse by requestUri={0}.", requestUri);
            }
            catch (Exception ex) {
                CLog.Error("Close HttpWebResponse failed by requestUri={0}.", ex, requestUri);
            }
        }

        private static Stream GetRequestStream(HttpWebRequest webRequest, string requestUri)
        {
            Stream requestStream = null;
            try {
                requestStream = webRequest.GetRequestStream();
            }
            catch (Exception ex) {
                CLog.Error("Get RequestStream failed by requestUri={0}.", ex, requestUri);
                return null;
            }
            if (requestStream == null) {
                CLog.Error("Get RequestStream failed by requestUri={0}.", requestUri);
                return null;
            }

            CLog.Verbose("Get RequestStream by requestUri={0}.", requestUri);
            return requestStream;
        }

        private static Stream GetResponseStream(HttpWebResponse webResponse, string requestUri)
        {
            Stream responseStream = null;
            try {
                responseStream = webResponse.GetResponseStream();
            }
            catch (Exception ex) {
                CLog.Error("Get ResponseStream failed by requestUri={0}.", ex, requestUri);
                return null;
            }
            if (responseStream == null) {
                CLog.Error("Get ResponseStream failed by requestUri={0}.", requestUri);
                return null;
            }

            CLog.Verbose("Get ResponseStream by requestUri={0}.", requestUri);
            return responseStream;
        }

        /// <summary>
        /// Like CloseWebResponse, a failing close is logged and not rethrown.
        /// </summary>
        private static void CloseStream(Stream stream, string streamName, string requestUri)
        {
            try {
                stream.Close();
                stream.Dispose();
                CLog.Verbose("Close {0} by requestUri={1}.", streamName, requestUri);
            }
            catch (Exception ex) {
                CLog.Error("Close {0} failed by requestUri={1}.", ex, streamName, requestUri);
            }
        }

        /// <summary>
        /// Pairs with an empty key or an empty value are skipped. Headers.Set replaces any value
        /// already present under the same name. The result is true only if every non-empty header
        /// was set.
        /// </summary>
        private static bool AddHeaders(HttpWebRequest webRequest, string requestUri, Dictionary<string, string> headers)
        {
            bool addHeadersSuccess = true;
            foreach (KeyValuePair<string, string> header in headers) {
                if (!string.IsNullOrEmpty(header.Key) && !string.IsNullOrEmpty(header.Value)) {
                    try {
                        webRequest.Headers.Set(header.Key, header.Value);
                    }
                    catch (Exception ex) {
                        CLog.Error("Set HttpWebRequest Headers error: name={0}, value={1} when requestUri={2}.", ex, header.Key, header.Value, requestUri);
                        // A failing header is left out and the later headers are still added.
                        // ProcessRequest ignores this result and sends the request anyway.
                        addHeadersSuccess = false;
                    }
                }
            }
            return addHeadersSuccess;
        }

        /// <summary>
        /// Must run before ReadResponse, since the body has to be fully written and the request
        /// stream closed before GetResponse sends the request. Returns false if the stream cannot
        /// be opened or the write fails.
        /// </summary>
        private static bool PostRequest(HttpWebRequest webRequest, string requestUri, string postParameter, string postContentType, Encoding encoding, Dictionary<string, string> headers)
        {
            // ContentLength is the byte count, not the character count: "a=1&b=é" has 7 characters
            // but 8 UTF-8 bytes, because é takes two.
            byte[] bytes = encoding.GetBytes(postParameter);
            webRequest.Method = "POST";
            webRequest.ContentType = postContentType;
            webRequest.ContentLength = bytes.Length;

            // Post request.
            Stream requestStream = GetRequestStream(webRequest, requestUri);
            if (requestStream == null) {
                return false;
            }
            bool postRequestSuccess = false;
            // This sets the log layout. A parameter containing a newline gets "\r\n" before it so
            // it starts on its own line. A single-line parameter such as "a=1" is written in-line,
            // indented by three spaces and preceded by one space.
            string strCrlfInline = postParameter.Contains("\n") ? string.Empty : "   ";
            string strCrlf = string.IsNullOrEmpty(strCrlfInline) ? "\r\n" : " ";
            string strHeaders = string.Empty;
            if (headers != null) {
                foreach (KeyValuePair<string, string> header in headers) {
                    if (!string.IsNullOrEmpty(header.Key) && !string.IsNullOrEmpty(header.Value)) {
                        if (!string.IsNullOrEmpty(strHeaders)) {
                            strHeaders += ", ";
                        }
                        // Header values can carry credentials, so the trace log names the headers
                        // only, for example "[Authorization]=******".
                        strHeaders += "[" + header.Key + "]=******";
                    }
                }
            }

            try {
                requestStream.Write(bytes, 0, bytes.Length);
                CLog.Trace("Post HttpWebRequest by requestUri={0}, postContentType={1}, contentLength={2}, encoding={3}.\r\n{4}Post Parameter is:{5}{6}.\r\n{7}Headers is:{8}{9}.",
                          requestUri, postContentType, webRequest.ContentLength, encoding,
                          strCrlfInline, strCrlf, postParameter, strCrlfInline, strCrlf, strHeaders);
                postRequestSuccess = true;
            }
            catch (Exception ex) {
                CLog.Error("Post HttpWebRequest failed by requestUri={0}, postContentType={1}, contentLength={2}, encoding={3}.\r\n{4}Post Parameter is:{5}{6}.\r\n{7}Headers is:{8}{9}.",
                           ex, requestUri, postContentType, webRequest.ContentLength, encoding,
                           strCrlfInline, strCrlf, postParameter, strCrlfInline, strCrlf, strHeaders);
            }
            // The request stream is closed whether or not the write succeeded.
            CloseStream(requestStream, "RequestStream", requestUri);
            return postRequestSuccess;
        }

        /// <summary>
        /// Disposing the StreamReader also disposes responseStream. An empty body is logged as an
        /// error and returns empty, so a caller cannot tell an empty reply from a failed one.
        /// </summary>
        private static string ReadResponse(Stream responseStream, string requestUri, Encoding encoding)
        {
            string response = string.Empty;
            try {
                using (var reader = new StreamReader(responseStream, encoding)) {
                    response = reader.ReadToEnd();
                }
            }
            catch (Exception ex) {
                CLog.Error("Read Response failed by requestUri={0}.", ex, requestUri);
                return string.Empty;
            }

            if (string.IsNullOrEmpty(response)) {
                CLog.Error("Read Response failed by requestUri={0}.", requestUri);
                return string.Empty;
            }
            // Same layout rule as in PostRequest, applied to the reply text for the trace log.
            string strCrlfInline = response.Contains("\n") ? string.Empty : "   ";
            string strCrlf = string.IsNullOrEmpty(strCrlfInline) ? "\r\n" : " ";
            CLog.Trace("Read response by requestUri={0}.\r\n{1}Response is:{2}{3}.", requestUri, strCrlfInline, strCrlf, response);
            return response;
        }

        /// <summary>
        /// Resources are released in reverse order of acquisition: the response stream first, then
        /// the response. The response is closed even when its stream could not be obtained.
        /// </summary>
        private static string ReadResponse(HttpWebRequest webRequest, string requestUri, Encoding encoding)
        {
            // Get response from the server.
            HttpWebResponse webResponse = GetWebResponse(webRequest, requestUri);
            if (webResponse == null) {
                return string.Empty;
            }

            string response = string.Empty;
            Stream responseStream = GetResponseStream(webResponse, requestUri);
            if (responseStream != null) {
                response = ReadResponse(responseStream, requestUri, encoding);
                CloseStream(responseStream, "ResponseStream", requestUri);
            }
            CloseWebResponse(webResponse, requestUri);
            return response;
        }

        /// <summary>
        /// timeout is in milliseconds and is applied only when above zero; 0 keeps HttpWebRequest's
        /// own default. encoding defaults to UTF-8. Any failure at any step yields an empty string.
        /// </summary>
        public static string ProcessRequest(string requestUri, string postParameter = "", string postContentType = DefaultPostContentType, uint timeout = 0, Encoding encoding = null, Dictionary<string, string> headers = null)
        {
            postContentType = string.IsNullOrEmpty(postContentType) ? DefaultPostContentType : postContentType;
            encoding = encoding ?? DefaultEncoding;
            if (string.IsNullOrEmpty(requestUri)) {
                CLog.Error("Invalid requestUri when timeout={0}, postParameter={1} for ProcessRequest().", timeout, postParameter);
                return string.Empty;
            }

            HttpWebRequest webRequest = GetWebRequest(requestUri);
            if (webRequest == null) {
                return string.Empty;
            }

            if (timeout > 0) {
                webRequest.Timeout = (int)timeout;
            }

            // Add Header.
            if (headers != null) {
                AddHeaders(webRequest, requestUri, headers);
            }

            // The && short-circuits, so PostRequest runs only for a non-empty parameter. A failed
            // post returns before any response is requested.
            if (!string.IsNullOrEmpty(postParameter) && !PostRequest(webRequest, requestUri, postParameter, postContentType, encoding, headers)) {
                return string.Empty;
            }

            return ReadResponse(webRequest, requestUri, encoding);
        }

        /// <summary>
        /// Defaults to the JSON content type and rejects a null parameter before serializing.
        /// </summary>
        public static string ProcessRequest<TPostParameter>(string requestUri, TPostParameter postParameter, string postContentType = DefaultPostContentTypeByJson, uint timeout = 0, Encoding encoding = null, Dictionary<string, string> headers = null)
        {
            postContentType = string.IsNullOrEmpty(postContentType) ? DefaultPostContentTypeByJson : postContentType;
            if (postParameter == null) {
                CLog.Error("Invalid postParameter when requestUri={0}, timeout={1} for ProcessRequest().", requestUri, timeout);
                return string.Empty;
            }

            // Process http web request by json parameter, return json string.
            string strPostParameter = CJson.Serialize(postParameter, Formatting.None, null);
            return ProcessRequest(requestUri, strPostParameter, postContentType, timeout, encoding, headers);
        }
    }
}
