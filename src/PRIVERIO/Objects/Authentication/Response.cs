/*
 * Holds the access and refresh tokens returned by authentication.
 */
namespace CyroNor.PRIVERIO.Objects.Authentication
{
    public class Response
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }

        public Response() { }
    }
}
