/*
 * Builds a new RestClient on every Get call from static token state shared by all callers. When
 * both tokens are set, the client sends the bearer token and the refresh token. It also gets an
 * interceptor that stores any renewed token a response carries, so the next client built by Get
 * uses it. The tenant header is always sent.
 */
using CyroNor.JalvovikIO;
using CyroNor.JalvovikIO.Requests;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators.OAuth2;
using RestSharp.Interceptors;
using RestSharp.Serializers.NewtonsoftJson;

namespace CyroNor.JalvovikIO
{
    public class JalvovikIOClient
    {
        public static string Token { get; set; }
        public static string RefreshToken { get; set; }
        /// <summary>
        /// Both tokens must be non-empty. With only one set, Get builds a client with no
        /// authentication headers and no interceptor.
        /// </summary>
        public static bool IsAuthenticated =>
            !string.IsNullOrEmpty(Token)
            && !string.IsNullOrEmpty(RefreshToken);
        /// <summary>
        /// Get neither reads nor sets this property.
        /// </summary>
        public static RestClient RestClient { get; set; }
        /// <summary>
        /// The tokens and company code are read at call time, so changes made through the setters
        /// or the interceptor apply to the next client built.
        /// </summary>
        public static RestClient Get()
        {
            var options = new RestClientOptions(RoutesManager.Domain);
            if (IsAuthenticated)
            {
                options.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(Token, "Bearer");
                options.Interceptors.Add(new HeaderInterceptor());
            }

            // Dates are converted to local time when read and written with the local offset.
            var jsonSettings = new JsonSerializerSettings
            {
                DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffK",
                DateTimeZoneHandling = DateTimeZoneHandling.Local
            };
            RestClient client = new RestClient(options, configureSerialization: s => s.UseNewtonsoftJson(jsonSettings));
            // Each company has its own tenant on the portal, selected by prefixing the company
            // code, e.g. code 12 gives jalvovik12.
            client.AddDefaultHeader("x-tenant-id", $"jalvovik{JalvovikIOManager.CompanyCode}");
            if (IsAuthenticated)
            {
                client.AddDefaultHeader("x-refresh-token", RefreshToken);
            }
            return client;
        }

        public static void SetBearerToken(string token) => Token = token;
        public static void SetRefreshToken(string token) => RefreshToken = token;
    }

    class HeaderInterceptor : Interceptor
    {
        public override ValueTask AfterHttpRequest(HttpResponseMessage responseMessage, CancellationToken cancellationToken)
        {
            // FirstOrDefault on a pair sequence gives a default pair with a null Key when the
            // header is absent. Only the first value of the header is kept.
            var header = responseMessage.Headers.Where(x => x.Key == "x-new-auth-token").FirstOrDefault();
            if (header.Key != null)
            {
                JalvovikIOClient.Token = header.Value.First();
            }
            return base.AfterHttpRequest(responseMessage, cancellationToken);
        }
    }
}
