/*
 * Carries the login credentials that Authenticate sends as the JSON request body.
 */
namespace CyroNor.Ellarix.Objects.Authentication
{
    public class Body
    {
        public string username { get; set; }
        public string password { get; set; }

    }
}
