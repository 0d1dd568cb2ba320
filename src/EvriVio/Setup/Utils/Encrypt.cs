/*
 * Hashes a string with unsalted MD5 into a fixed-length hex id, so equal inputs always give equal
 * ids.
 */
using System.Security.Cryptography;
using System.Text;

namespace EvriVio.Setup.Utils
{
    public static class Encrypt
    {
        /// <summary>
        /// MD5 of the UTF-8 bytes, as 32 lower-case hex characters.
        /// </summary>
        public static string CreateMD5UniqueID(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                {
                    // Padding each byte to two digits keeps leading zeros, e.g. byte 0x0a gives
                    // "0a", not "a".
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
