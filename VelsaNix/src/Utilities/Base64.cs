using System;
using System.Text;

namespace VelsaNix.Utilities
{
    /// <summary>
    /// Base64 of the user name and password that Login and Register send (UTF-8 text).
    /// </summary>
    public static class Base64
    {
        public static string toBase64(string sText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(sText));
        }

        public static string fromBase64(string sBase64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(sBase64));
        }
    }
}
