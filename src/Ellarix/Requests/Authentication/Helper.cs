/*
 * Obtains an API token and installs it on the shared EllarixClient. With an empty username, the
 * password itself is taken as the token and no request is sent. Otherwise, the credentials are
 * posted to the login route and the returned token is installed. The parameterless overload builds
 * the body from EllarixManager's stored credentials.
 */
using RestSharp;
using CyroNor.Ellarix.Objects.Authentication;
using System.Threading.Tasks;

namespace CyroNor.Ellarix.Requests.Authentication
{
    public class Helper
    {
        public static string Username => EllarixManager.Username;
        public static string Password => EllarixManager.Password;

        public static async Task<Response> Authenticate(Body body)
        {
            if(string.IsNullOrEmpty(body.username)) //metodo viejo
            {
                EllarixClient.SetAuthentication(body.password);
                return new Response() { token = body.password };
            }
            var request = new RestRequest(RoutesManager.Login, Method.Post);
            request.AddJsonBody(body);

            // Forces a JSON content type so RestSharp deserializes the body into Response,
            // whatever type the server declares.
            request.OnBeforeDeserialization = (resp) =>
            {
                resp.ContentType = "application/json";
            };

            var response = await EllarixClient.Get().ExecuteAsync<Response>(request);

            // Any status other than 200, including other 2xx codes, throws with the status, body
            // and description.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new EllarixExceptions("Api Error", string.Format("{0} - {1} {2}",
                    response.StatusCode.ToString(), response.Content, response.StatusDescription));
            }

            // If a 200 body does not deserialize, the current authentication is left unchanged and
            // null is returned.
            if (response.Data != null)
            {
                EllarixClient.SetAuthentication(response.Data.token);
            }

            return response.Data;
        }

        /// <summary>
        /// Logs in with the credentials held by EllarixManager.
        /// </summary>
        public static Task<Response> Authenticate()
        {
            return Authenticate(BuildBody(Username, Password));
        }

        public static Body BuildBody(string username, string password)
        {
            return new Body()
            {
                username = username,
                password = password,
            };
        }
    }
}
