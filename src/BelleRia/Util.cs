/*
 * Encodes and decodes stored passwords and connection strings through PublicFuction's reversible
 * encryption.
 */
using System;
using BelleRia.Base;

namespace BelleRia
{
    /// <summary>
    /// 密码、连接串的可逆编码（DES，见 PublicFuction.Encrypt）
    /// </summary>
    public class Util
    {
        public static string Encode(string str)
        {
            return PublicFuction.Encrypt(str);
        }

        /// <summary>
        /// 解码，不是编码串时返回空串
        /// </summary>
        public static string Decode(string str)
        {
            if (string.IsNullOrEmpty(str)) return string.Empty;
            try
            {
                string s = PublicFuction.Decrypt(str);
                // Output equal to its input is taken as a string that was never encoded and gives
                // an empty string, as a FormatException does; other exceptions propagate.
                return s == str ? string.Empty : s;
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }
    }
}
