/*
 * Keeps the session token in static state shared across the process and builds RestSharp clients
 * from it. Each Get creates a new client for the configured domain and, once a token is set,
 * attaches that token as a session cookie header.
 */
using System.Net;
using System.Text.Json;
using CyroNor.ApiSAP.Objects.Authentication;
using RestSharp;
using RestSharp.Serializers.Json;

namespace CyroNor.ApiSAP
{
    public class SapClient
    {
        public static string Token { get; set; }

        public static bool IsAuthenticated => !string.IsNullOrEmpty(Token);
        public static CookieContainer CookieJar;
        public static RestClient Get()
        {
            RestClientOptions options = new RestClientOptions(Requests.RoutesManager.Domain);
            options.Expect100Continue = false;
            var client = new RestClient(options, configureSerialization: x => x.UseSystemTextJson(new JsonSerializerOptions(JsonSerializerDefaults.General)));

            if (IsAuthenticated)
            {
                // The cookie is sent as a raw default header with a fixed route value, so
                // CookieJar plays no part in it.
                client.AddDefaultHeader("Cookie", $"B1SESSION={Token}; ROUTEID=.node1");
            }
            return client;
        }
        public static void PurgeAuthentication()
        {
            // Clearing Token makes IsAuthenticated false, so clients built after this carry no
            // cookie.
            Token = null;
            CookieJar = null;
        }

        
        public static void SetAuthentication(RestResponse<Response> response)
        {
            // Data is read without a null check, so this must be called only with a response that
            // was successfully deserialized.
            Token = response.Data.SessionId;
        }
    }
}
