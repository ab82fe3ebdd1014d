/*
 * Login request body with a user name, password and company name, filled through setters after the
 * empty constructor runs.
 */
using RestSharp.Serializers;

namespace CyroNor.PRIVERIO.Objects.Authentication
{
    public class Body
    {
        public string username { get; set; }
        public string password { get; set; }
        public string companyName { get; set; }

        public Body() { }
    }
}
