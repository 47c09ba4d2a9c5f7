/*
 * Computes the MD5 digest of a byte array and returns it as lowercase hex, two characters per
 * byte, so "f" is padded to "0f". The provider is created on the first call and reused by every
 * later call.
 */
using System;
using System.Security.Cryptography;


namespace Torteza.Utility
{
    internal class MD5Utility
    {
        private static MD5CryptoServiceProvider md5 = null;


        /// <summary>
        /// MD5計算
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToHex(byte[] bytes)
        {
            if (null == md5)
            {
                md5 = new MD5CryptoServiceProvider();
            }

            byte[] ret = md5.ComputeHash(bytes);

            string rt = string.Empty;
            for (int cnt = 0; cnt < ret.Length; cnt++)
            {
                rt += Convert.ToString(ret[cnt], 16).PadLeft(2, '0');
            }

            return (rt.PadLeft(32, '0'));
        }
    }
}
