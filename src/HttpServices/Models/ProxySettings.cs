using System;

namespace LanlaZa.DesignServiceApplication.HttpServices.Models
{
    /// <summary>
    /// Proxy server and its credentials, as the host's environment gives them.
    /// </summary>
    public class ProxySettings
    {
        public ProxySettings(string url, string userName, string password)
        {
            Url = url;
            UserName = userName;
            Password = password;
        }

        public string Url { get; }
        public string UserName { get; }
        public string Password { get; }

        /// <summary>
        /// True when the server is an absolute URI.
        /// </summary>
        public bool IsValidServer() => Uri.IsWellFormedUriString(Url, UriKind.Absolute);

        /// <summary>
        /// True when a user name is given.
        /// </summary>
        public bool AreValidCredentials() => !string.IsNullOrEmpty(UserName);
    }
}
