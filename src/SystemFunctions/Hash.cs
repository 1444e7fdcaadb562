using System.Security.Cryptography;
using System.Text;

namespace ET9300Utilities.SystemFunctions
{
    /// <summary>
    /// Hash values of texts.
    /// </summary>
    public static class Hash
    {
        /// <summary>
        /// SHA-256 of the UTF-8 text as upper case hex; null gives an empty string.
        /// </summary>
        public static string CreateHashFromString(string text)
        {
            if (text == null)
                return string.Empty;
            using (SHA256 sha = SHA256.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }
    }
}
