using System;
using System.Security.Cryptography;
using System.Text;

namespace Brarozo.Shell.Infrastructure.Utilities
{
    /// <summary>
    /// Keeps stored passwords and secrets encrypted for the current Windows user (DPAPI), as
    /// Base64 text.
    /// </summary>
    internal static class EncryptionUtils
    {
        public static string Encrypt(string data)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, DataProtectionScope.CurrentUser));
        }

        public static string Decrypt(string data)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(data), null, DataProtectionScope.CurrentUser));
        }
    }
}
