/*
 * Converts strings to uppercase hexadecimal DES ciphertext and back. The key is either passed in
 * or read from the DESKey application setting. Both directions build their provider through
 * Create, so only the first eight characters of a key matter.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace BelleRia.Ado
{
    /// <summary>
    /// DES 加解密，密文为十六进制字符串（登录 Token、会话账号）
    /// 密钥取前 8 个字符，同时作为向量
    /// </summary>
    public class OADes
    {
        /// <summary>
        /// Read once, when the class is first used, and passed unchanged to Create by the
        /// one-argument overloads.
        /// </summary>
        private static readonly string DEFAULT_KEY = System.Configuration.ConfigurationManager.AppSettings["DESKey"];

        public string EncryStrHex(string str)
        {
            return EncryStrHex(str, DEFAULT_KEY);
        }

        public string EncryStrHex(string str, string key)
        {
            using (DESCryptoServiceProvider des = Create(key))
            {
                byte[] input = Encoding.UTF8.GetBytes(str);
                // With the provider's default PKCS7 padding, the output is the next multiple of 8
                // bytes above the input length. For example, 5 bytes give 8 (16 hex characters)
                // and 8 bytes give 16 (32 hex characters).
                byte[] output = des.CreateEncryptor().TransformFinalBlock(input, 0, input.Length);
                StringBuilder sb = new StringBuilder();
                foreach (byte b in output)
                    sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        public string DecryStrHex(string str)
        {
            return DecryStrHex(str, DEFAULT_KEY);
        }

        public string DecryStrHex(string str, string key)
        {
            // Each two hex characters make one byte; the integer division drops an odd trailing
            // character.
            byte[] input = new byte[str.Length / 2];
            for (int i = 0; i < input.Length; i++)
                input[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
            using (DESCryptoServiceProvider des = Create(key))
            {
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(input, 0, input.Length));
            }
        }

        private static DESCryptoServiceProvider Create(string key)
        {
            // A short key such as "abc" becomes "abc" plus five spaces, and a longer key is cut to
            // its first 8 characters.
            byte[] k = Encoding.ASCII.GetBytes(key.PadRight(8).Substring(0, 8));
            return new DESCryptoServiceProvider { Key = k, IV = k };
        }
    }
}
