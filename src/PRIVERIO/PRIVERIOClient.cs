/*
 * Builds a RestSharp client for the routes domain with Newtonsoft JSON settings, a tenant header
 * and, when a token is set, bearer authorization. The token is static and read when Get runs, so
 * SetBearerToken must be called before Get for the client to send it.
 */
using ERP.Domain.Components;
using ERP.Domain.Utilities.String;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Authenticators.OAuth2;
using RestSharp.Serializers;
using RestSharp.Serializers.NewtonsoftJson;

namespace CyroNor.PRIVERIO
{
    public class PRIVERIOClient
    {
        public static string Token { get; set; }
        public static bool IsAuthenticated { get { return !string.IsNullOrEmpty(Token); } }
        public static RestClient RestClient { get; set; }

        public static RestClient Get()
        {
            var options = new RestClientOptions(JalvovikIO.Requests.RoutesManager.Domain);
            if (IsAuthenticated)
            {
                options.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(Token, "Bearer");
            }

            // Dates are written with milliseconds and a literal Z suffix, and are handled as local
            // time.
            var jsonSettings = new Newtonsoft.Json.JsonSerializerSettings()
            {
                DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffZ",
                DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Local
            };
          
            RestClient client = new RestClient(options, configureSerialization: s => s.UseNewtonsoftJson(jsonSettings));
            // The tenant header is "jalvovik" followed by the company code, read on every call.
            client.AddDefaultHeader("x-tenant-id", "jalvovik" + PRIVERIOManager.CompanyCode);
            return client;
        }
        
        /// <summary>
        /// Only clients built by later Get calls pick up the new token.
        /// </summary>
        public static void SetBearerToken(string token)
        {
            Token = token;
        }
    }
}
