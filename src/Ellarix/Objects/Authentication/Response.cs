/*
 * Holds the token from the login reply, which Authenticate installs on the client.
 */
namespace CyroNor.Ellarix.Objects.Authentication
{
    public class Response
    {
        public string token { get; set; }

    }
}
