/*
 * Logs in to the remote service and keeps the returned tokens on the shared client. Authenticate
 * posts the credentials to the login route, throws JalvovikIOExceptions on any status other than
 * OK, then stores the bearer and refresh tokens before returning the response body.
 * TryAuthenticate wraps it and returns null instead of throwing.
 */
using CyroNor.JalvovikIO.Functions;
using CyroNor.JalvovikIO.Objects.Authentication;
using ERP.Database;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Extensions;
using ERP.Domain.Utilities.MathExtensions;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using System;
using System.Net;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace CyroNor.JalvovikIO.Requests.Authentication
{
    public class Helper
    {
        #region Public Methods
        public static async Task<Response> TryAuthenticate(string username, string password, string companyName = "")
        {
            try
            {
                return await Helper.Authenticate(username, password, companyName);
            }
            catch (Exception)
            {
                // Every failure, whether an error status or any other exception, becomes null, so
                // callers cannot tell a rejected login from other errors.
                return null;
            }
        }
        public static async Task<Response> Authenticate(string username, string password, string companyName = "")
        {
            var request = new RestRequest(RoutesManager.Login, Method.Post);
            request.AddJsonBody<Body>(new Body { username = username, password = password, companyName = companyName });

            var response = await JalvovikIOClient.Get().ExecuteAsync<Response>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error",
                    $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }

            // Tokens are stored only after the status check passes, so a failed login leaves the
            // client's earlier tokens in place.
            JalvovikIOClient.SetBearerToken(response.Data.access_token);
            JalvovikIOClient.SetRefreshToken(response.Data.refresh_token);

            return response.Data;
        }
        #endregion
    }
}
