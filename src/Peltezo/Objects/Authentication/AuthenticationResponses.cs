/*
 * Login request and reply shapes: a user name and password go out, and a token comes back.
 */
namespace CyroNor.Peltezo.Objects.Authentication
{
    public class Body
    {
        public string username { get; set; }= default!;
        public string password { get; set; }= default!;
    }

    public class Response
    {
        public string token { get; set; } = default!;
    }
}
