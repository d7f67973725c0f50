using System;
using System.Security.Cryptography;
using System.Text;

namespace Geoglyph.Framework.Extensions
{
    /// <summary>
    /// String encodings for the backend's URLs.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The lower-case hex MD5 hash of the string's UTF-8 bytes.
        /// </summary>
        public static string ToMD5Hash(this string value)
        {
            using (MD5 md5 = MD5.Create())
            {
                var hash = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(value)))
                    hash.Append(b.ToString("x2"));
                return hash.ToString();
            }
        }

        /// <summary>
        /// The Base64 encoding of the string's UTF-8 bytes.
        /// </summary>
        public static string ToBase64(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }
    }
}
