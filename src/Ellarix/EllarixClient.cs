/*
 * Keeps the bearer token in static, process-wide state and builds a fresh RestSharp client on each
 * call against the configured domain. The token is attached only when set, so a client built
 * before SetAuthentication sends no authorization. Every client also carries a fixed
 * Accept-Profile header.
 */
using CyroNor.Ellarix.Requests;
using RestSharp;
using RestSharp.Authenticators.OAuth2;

namespace CyroNor.Ellarix
{
    public class EllarixClient
    {
        public static string? Token { get; set; }

        public static bool IsAuthenticated
        {
            get
            {
                return !string.IsNullOrEmpty(Token);
            }
        }

        public static RestClient Get()
        {
            var clientOptions = new RestClientOptions(RoutesManager.Domain);
            if (IsAuthenticated)
            {
                clientOptions.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(Token, "Bearer");
            }

            RestClient client = new RestClient(clientOptions);
            client.AddDefaultHeader("Accept-Profile", "jalvovik");
            return client;
        }

        public static void SetAuthentication(string token)
        {
            Token = token;
        }
    }
}
