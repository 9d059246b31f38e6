using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace Alvefen.MferViewer.Common
{
    static class Extensions
    {
        public static string DecUnicode(this string str)
        {
            var reg = new Regex(@"(\\u){1}[0-9a-fA-F]{4}");
            MatchEvaluator replaceEvaluator = delegate(Match match)
            {
                var arrBase = BitConverter.GetBytes(Convert.ToUInt16(match.Groups[0].Value.Replace("\\u", ""), 16));
                return Encoding.Unicode.GetString(arrBase);
            };
            return reg.Replace(str, replaceEvaluator);
        }

        public static string SHA256(this string passwd)
        {
            // バイト配列に変換
            byte[] arrBase = System.Text.Encoding.UTF8.GetBytes(passwd);

            // ハッシュを求める
            SHA256CryptoServiceProvider crypto = new SHA256CryptoServiceProvider();
            byte[] crypbyte = crypto.ComputeHash(arrBase);
            crypto.Dispose();

            // 16進文字列に変換
            StringBuilder crypresult = new StringBuilder();
            foreach (byte tmpbyte in crypbyte)
            {
                // X2 writes each byte as two uppercase digits, for example 10 as 0A, so the result
                // is 64 characters.
                crypresult.AppendFormat("{0:X2}", tmpbyte);
            }

            // 文字列のパスワード
            return crypresult.ToString();
        }
    }
}
