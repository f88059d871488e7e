// Stand-in for Belrezo.Util.Helpers.SecurityUtils (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// Protects short secrets for the current user with the data protection API (DPAPI), as
    /// Base64 text that only the same user can decrypt again.
    /// </summary>
    public static class SecurityUtils
    {
        public static string DPAPI_EncryptToBase64String(string plainText)
        {
            if (plainText == null)
            {
                return null;
            }
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            byte[] encrypted = ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encrypted);
        }

        public static string DPAPI_DecryptFromBase64String(string base64Text)
        {
            if (string.IsNullOrEmpty(base64Text))
            {
                return base64Text;
            }
            byte[] encrypted = Convert.FromBase64String(base64Text);
            byte[] data = ProtectedData.Unprotect(encrypted, null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
    }
}
