namespace LanlaZa.DesignServiceApplication.HttpServices.Models
{
    /// <summary>
    /// The user's credentials for the design service.
    /// </summary>
    public class AuthenticationCredentials
    {
        public AuthenticationCredentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public string Password { get; }
    }
}
