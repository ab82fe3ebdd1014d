/*
 * Logs in at the API's login route and passes the returned access token to the shared
 * PRIVERIOClient before handing the login response back. Authenticate and AuthenticateSync build
 * the same JSON body. They differ only in awaiting ExecuteAsync versus blocking on Execute, and
 * both throw on any status other than 200. The Try variants wrap them and turn any exception into
 * a null result.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using CyroNor.PRIVERIO.Objects.Authentication;

namespace CyroNor.PRIVERIO.Requests.Authentication
{
    public class Helper
    {
        /// <summary>
        /// Every failure comes back as null, so callers can't tell the causes apart: a non-200
        /// status, a network error, or a body without a usable token.
        /// </summary>
        public static async Task<Response> TryAuthenticate(string username, string password, string companyName = "")
        {
            try
            {
                return await Authenticate(username, password, companyName);
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static async Task<Response> Authenticate(string username, string password, string companyName = "")
        {
            var request = new RestRequest(RoutesManager.Login, Method.Post);
            // companyName defaults to an empty string and is still sent in the body rather than
            // left out.
            request.AddJsonBody(new Body
            {
                username = username,
                password = password,
                companyName = companyName
            });
            var response = await PRIVERIOClient.Get().ExecuteAsync<Response>(request);
            // Only 200 counts as success, so a 201 or 204 reply also throws.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new PRIVERIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            // The token is stored only after a 200 reply. If the body didn't deserialize, Data is
            // null and this line throws instead.
            PRIVERIOClient.SetBearerToken(response.Data.access_token);
            return response.Data;
        }
        /// <summary>
        /// Applies the same null-on-any-exception rule as TryAuthenticate, for callers that can't
        /// await.
        /// </summary>
        public static Response TryAuthenticateSync(string username, string password, string companyName = "")
        {
            try
            {
                return AuthenticateSync(username, password, companyName);
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static Response AuthenticateSync(string username, string password, string companyName = "")
        {
            var request = new RestRequest(RoutesManager.Login, Method.Post);
            request.AddJsonBody(new Body
            {
                username = username,
                password = password,
                companyName = companyName
            });
            // Execute blocks the calling thread until the reply arrives.
            var response = PRIVERIOClient.Get().Execute<Response>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new PRIVERIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            PRIVERIOClient.SetBearerToken(response.Data.access_token);
            return response.Data;
        }
    }
}
