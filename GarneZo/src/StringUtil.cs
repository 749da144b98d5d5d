/*
 * Adds string extension methods that DES-encrypt UTF-16 text into Base64 and reverse it, both with
 * the shared key and IV; null or empty input returns null instead of throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GarneZo {

    public static class StringUtil {

        /// <summary>
        /// Crypt and Decrypt must use the same key and IV, or the round trip breaks.
        /// </summary>
        private static readonly byte[] key = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
        private static readonly byte[] iv = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };

        // 加密
        public static string Crypt(this string text) {
            if (String.IsNullOrEmpty(text))
                return null;

            ICryptoTransform ct = DES.Create().CreateEncryptor(StringUtil.key, StringUtil.iv);
            byte[] input = Encoding.Unicode.GetBytes(text);
            return Convert.ToBase64String(ct.TransformFinalBlock(input, 0, input.Length));
        }
        // 解密
        public static string Decrypt(this string text) {
            if (String.IsNullOrEmpty(text))
                return null;

            ICryptoTransform ct = DES.Create().CreateDecryptor(StringUtil.key, StringUtil.iv);
            // Input that is not valid Base64 throws FormatException here.
            byte[] input = Convert.FromBase64String(text);
            byte[] output = ct.TransformFinalBlock(input, 0, input.Length);
            return Encoding.Unicode.GetString(output);
        }
    }
}
