using System.Security.Cryptography;
using System.Text;

namespace CefSharpShared
{
    /// <summary>
    /// A proxy's address and credentials; the password is kept encrypted for the current user.
    /// </summary>
    public class ProxyInfo
    {
        public string Address { get; }
        public string UserName { get; }
        private readonly byte[] EncryptedPassword;

        public ProxyInfo(string address, string userName, string password)
        {
            Address = address;
            UserName = userName;
            EncryptedPassword = password == null ? null : ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
        }

        public string DecryptPassword()
        {
            return EncryptedPassword == null ? null : Encoding.UTF8.GetString(ProtectedData.Unprotect(EncryptedPassword, null, DataProtectionScope.CurrentUser));
        }
    }
}
