using Connector;

namespace Utilities
{
    /// <summary>
    /// The logged-in user, as the key server describes it. Password is the MD5 hash that the key
    /// server and the FTP storage are given; RealPassword is what the user typed, without spaces.
    /// </summary>
    public class UserData
    {
        public int CustomerId { get; set; }
        public UserRole Role { get; set; }
        public int? CompanyId { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public bool ChangePassword { get; set; }
        public bool IsLocalKeyStore { get; set; }
        public string Password { get; set; }
        public string RealPassword { get; set; }
        public string Phrase { get; set; }
        public string AutoHash { get; set; }
        public bool HasPrivateKey { get; set; }
        /// <summary>
        /// FTP limits in MB.
        /// </summary>
        public int MaxUpload { get; set; }
        public int MaxDownload { get; set; }
    }
}
