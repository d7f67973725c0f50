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
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(value)));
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
