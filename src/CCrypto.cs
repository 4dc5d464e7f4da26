/*
 * Encrypts and decrypts strings with AES-128 in CBC mode with PKCS7 padding, and computes SHA-1
 * and MD5 digests as uppercase hex. AesEncrypt derives the key with AesGetKeyBytes, draws a fresh
 * IV from AesGetIv, puts the IV in front of the ciphertext and returns base64 with two characters
 * swapped. AesDecrypt undoes the swap, reads the IV back from the first 16 bytes and decrypts the
 * rest. Each method takes an optional encoding that defaults to UTF-8 and must match between
 * encryption and decryption. Invalid input and any exception are logged with the content masked
 * and give an empty string.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SystemCore
{
    public static class CCrypto
    {
        /// <summary>
        /// Used both as the key length and as the IV length in bytes, matching the 128-bit KeySize
        /// and BlockSize set on the cipher, and as the size of the IV prefix that AesDecrypt
        /// strips.
        /// </summary>
        const int AesKeyIvLength = 16;
        /// <summary>
        /// 預設編碼
        /// </summary>
        public static Encoding DefaultEncoding { get { return Encoding.UTF8; } }

        /// <summary>
        /// Derives the 16-byte AES key from a passphrase: up to the first 16 encoded bytes are
        /// bit-inverted, and any remaining positions are zero. For example, a 3-byte key gives 3
        /// inverted bytes followed by 13 zeros, and only the first 16 bytes of a longer key affect
        /// the result, so keys that share those bytes produce the same AES key.
        /// </summary>
        static byte[] AesGetKeyBytes(string key, Encoding encoding)
        {
            var keyBytes = encoding.GetBytes(key);
            var bytes = new byte[AesKeyIvLength];
            var copyLength = Math.Min(keyBytes.Length, bytes.Length);
            // 複製密碼
            Array.Copy(keyBytes, bytes, copyLength);
            // 對已複製的密碼做反向位元
            for (int i = 0; i < copyLength; ++i)
                bytes[i] = (byte)~bytes[i];
            // 未複製的密碼補 0
            for (int i = copyLength; i < bytes.Length; ++i)
                bytes[i] = 0;
            return bytes;
        }

        /// <summary>
        /// Builds a new IV of 16 characters, each picked from the 62 letters and digits by a
        /// cryptographic random byte taken modulo 62, so the IV is always printable ASCII.
        /// </summary>
        static string AesGetIv()
        {
            var rtn = new StringBuilder();
            const string chars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            using (var rng = new RNGCryptoServiceProvider())
            {
                var randomBytes = new byte[AesKeyIvLength];
                rng.GetBytes(randomBytes);
                for (int i = 0; i < AesKeyIvLength; ++i)
                    rtn.Append(chars[randomBytes[i] % chars.Length]);
            }
            return rtn.ToString();
        }

        /// <summary>
        /// 用 AES 方式, 填充編碼加密 RijndaelManaged 加密
        /// </summary>
        /// <param name="content">要加密的內容</param>
        /// <param name="key">密碼</param>
        /// <param name="encoding">編碼</param>
        /// <returns>string</returns>
        public static string AesEncrypt(string content, string key, Encoding encoding = null)
        {
            // Empty content is rejected like null, so an empty string can't be encrypted; the log
            // masks both values and shows only whether each was given.
            if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(key))
            {
                CLog.Error("Invalid content={0}, key={1} for AesEncrypt().",
                    string.IsNullOrEmpty(content) ? string.Empty : "******", string.IsNullOrEmpty(key) ? string.Empty : "******");
                return string.Empty;
            }
            if (encoding == null)
                encoding = DefaultEncoding;
            // A new IV on every call means the same content and key give different output each
            // time.
            var iv = AesGetIv();
            // The IV is plain ASCII text, so it is always AesKeyIvLength bytes, whatever the
            // encoding of the content.
            var ivBytes = Encoding.ASCII.GetBytes(iv);
            try
            {
                using (var rm = new RijndaelManaged())
                {
                    // KeySize and BlockSize are set before Key and IV because assigning a size
                    // discards any key or IV the algorithm object already holds.
                    rm.Mode = CipherMode.CBC;
                    rm.Padding = PaddingMode.PKCS7;
                    rm.KeySize = 128;
                    rm.BlockSize = 128;
                    rm.Key = AesGetKeyBytes(key, encoding);
                    rm.IV = ivBytes;
                    using (ICryptoTransform ct = rm.CreateEncryptor())
                    {
                        byte[] contentBytes = encoding.GetBytes(content);
                        var encryptBytes = ct.TransformFinalBlock(contentBytes, 0, contentBytes.Length);
                        // The output is the 16 IV bytes followed by the ciphertext, which PKCS7
                        // pads to a multiple of 16 bytes; a 5-byte content gives 16 bytes of
                        // ciphertext, 32 bytes in all, and 44 base64 characters.
                        var transformBytes = new byte[ivBytes.Length + encryptBytes.Length];
                        Array.Copy(ivBytes, transformBytes, ivBytes.Length);
                        Array.Copy(encryptBytes, 0, transformBytes, ivBytes.Length, encryptBytes.Length);
                        // Swapping '/' and '+' for '_' and '-' removes the two base64 characters
                        // that are special in URL paths and file names; '=' padding is left in,
                        // and AesDecrypt undoes the swap before decoding.
                        return Convert.ToBase64String(transformBytes).Replace('/', '_').Replace('+', '-');
                    }
                }
            }
            catch (Exception ex) { CLog.Error("AES encrypt ****** failed.", ex); }
            return string.Empty;
        }

        /// <summary>
        /// 用 AES 方式, 填充編碼解密 RijndaelManaged 解密
        /// </summary>
        /// <param name="content">要解密的內容</param>
        /// <param name="key">密碼</param>
        /// <param name="encoding">編碼</param>
        /// <returns>string</returns>
        public static string AesDecrypt(string content, string key, Encoding encoding = null)
        {
            if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(key))
            {
                CLog.Error("Invalid content={0}, key={1} for AesEncrypt().",
                    string.IsNullOrEmpty(content) ? string.Empty : "******", string.IsNullOrEmpty(key) ? string.Empty : "******");
                return string.Empty;
            }
            if (encoding == null)
                encoding = DefaultEncoding;
            // Undoes the swap so Convert.FromBase64String sees standard base64; malformed text
            // throws inside the try and ends as a logged empty result.
            string fixContent = content.Replace('_', '/').Replace('-', '+');
            try
            {
                var encryptBytes = Convert.FromBase64String(fixContent);
                // At least one byte must follow the 16-byte IV prefix; input that passes but has
                // no full cipher block still fails in TransformFinalBlock and is caught below.
                if (encryptBytes.Length <= AesKeyIvLength)
                {
                    CLog.Error("Invalid content length={0}(>{1}) for AesDecrypt().", content.Length, AesKeyIvLength);
                    return string.Empty;
                }
                var ivBytes = new byte[AesKeyIvLength];
                // The IV is read back from the prefix that AesEncrypt wrote, so no separate IV
                // needs to be stored.
                Array.Copy(encryptBytes, ivBytes, ivBytes.Length);
                using (var rm = new RijndaelManaged())
                {
                    rm.Mode = CipherMode.CBC;
                    rm.Padding = PaddingMode.PKCS7;
                    rm.KeySize = 128;
                    rm.BlockSize = 128;
                    rm.Key = AesGetKeyBytes(key, encoding);
                    rm.IV = ivBytes;
                    using (var ct = rm.CreateDecryptor())
                    {
                        // Only the bytes after the prefix are decrypted; a padding error from a
                        // wrong key or damaged data throws and is caught below, giving an empty
                        // string.
                        var contentBytes = ct.TransformFinalBlock(encryptBytes, ivBytes.Length, encryptBytes.Length - ivBytes.Length);
                        // The plaintext bytes are decoded with the same encoding that derived the
                        // key.
                        return encoding.GetString(contentBytes);
                    }
                }
            }
            catch (Exception ex) { CLog.Error("AES decrypt ****** failed.", ex); }
            return string.Empty;
        }

        /// <summary>
        /// 用 SHA1 加密
        /// </summary>
        /// <param name="content">要加密的內容</param>
        /// <param name="encoding">編碼</param>
        /// <returns>string</returns>
        public static string Sha1Encrypt(string content, Encoding encoding = null)
        {
            // Empty content gives an empty string, not the digest of empty input.
            if (string.IsNullOrEmpty(content))
            {
                CLog.Error("Invalid content for Sha1Encrypt().");
                return string.Empty;
            }
            if (encoding == null)
                encoding = DefaultEncoding;
            try
            {
                using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
                {
                    byte[] bytes_sha1_in = encoding.GetBytes(content);
                    // BitConverter.ToString writes each byte as two uppercase hex digits joined by
                    // '-'; removing the dashes gives a 40-character uppercase hex string for the
                    // 20-byte SHA-1 digest.
                    return BitConverter.ToString(sha1.ComputeHash(bytes_sha1_in)).Replace("-", "");
                }
            }
            catch (Exception ex) { CLog.Error("SHA1 encrypt ****** failed.", ex); }
            return string.Empty;
        }

        /// <summary>
        /// 用 MD5 加密
        /// </summary>
        /// <param name="content">要加密的內容</param>
        /// <param name="encoding">編碼</param>
        /// <returns>string</returns>
        public static string Md5Encrypt(string content, Encoding encoding = null)
        {
            // Empty content gives an empty string here too, not the digest of empty input.
            if (string.IsNullOrEmpty(content))
            {
                CLog.Error("Invalid content for Md5Encrypt().");
                return string.Empty;
            }
            if (encoding == null)
                encoding = DefaultEncoding;
            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] bytes_md5_in = encoding.GetBytes(content);
                    // Same formatting as Sha1Encrypt, giving 32 uppercase hex characters for the
                    // 16-byte MD5 digest.
                    return BitConverter.ToString(md5.ComputeHash(bytes_md5_in)).Replace("-", "");
                }
            }
            catch (Exception ex) { CLog.Error("MD5 encrypt ****** failed.", ex); }
            return string.Empty;
        }
    }
}
