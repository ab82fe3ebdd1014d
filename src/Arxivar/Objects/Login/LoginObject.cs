/*
 * Login request whose four credentials default to ArxivarManager's Username, Password, ClientId
 * and ClientSecret, read each time an instance is constructed.
 */
namespace CyroNor.Arxivar.Objects.Login
{
    public class LoginObject
    {
        public string username { get; set; } = ArxivarManager.Username;

        public string password { get; set; } = ArxivarManager.Password;

        public string clientId { get; set; } = ArxivarManager.ClientId;

        public string clientSecret { get; set; } = ArxivarManager.ClientSecret;

        public LoginObject() { }
    }
}
