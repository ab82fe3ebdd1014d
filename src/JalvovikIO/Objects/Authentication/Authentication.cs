/*
 * Request body with login credentials and company, and a response with access and refresh tokens.
 */
namespace CyroNor.JalvovikIO.Objects.Authentication
{
    public class Body
    {
        public string username { get; set; }
        public string password { get; set; }
        public string companyName { get; set; }
    }

    public class Response
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
    }
}
