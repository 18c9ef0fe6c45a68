namespace LanlaZa.DesignServiceApplication.HttpServices.Models
{
    /// <summary>
    /// What signing in gives: the access token and the lab's location id.
    /// </summary>
    public class AuthenticationResults
    {
        public AuthenticationResults(string token, string locationId)
        {
            Token = token;
            LocationId = locationId;
        }

        public string Token { get; }
        public string LocationId { get; }
    }
}
