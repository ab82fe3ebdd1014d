/*
 * Client of the PMOne roll service over REST. Each public method picks a route from RoutesManager
 * and goes through _getRolls or _readRoll to _execute. _execute sends the request, logs it, and
 * throws on any status other than 200. The APIS_ variants differ from the others only in their
 * path. The base address is read from appSettings each time a route is built, so each request uses
 * the current value of CyroNor.PMOne.Domain.
 */
using CyroNor.PMOne.Objects;
using ERP.Domain.Components;
using RestSharp;
using System.Net;

namespace CyroNor.PMOne.Requests
{
    /// <summary>
    /// Client of the PMOne roll service. Any reply other than 200 throws.
    /// </summary>
    public class Api
    {
        /// <summary>
        /// The rolls not yet read.
        /// </summary>
        public static Task<List<RollsWind>> GetRolls()
        {
            return _getRolls(RoutesManager.GetRolls);
        }

        public static Task<List<RollsWind>> APIS_GetRolls()
        {
            return _getRolls(RoutesManager.APIS_GetRolls);
        }

        /// <summary>
        /// Confirms the roll with this barcode as read.
        /// </summary>
        public static Task ReadRoll(string barcode)
        {
            return _readRoll(RoutesManager.ReadRoll, barcode);
        }

        public static Task APIS_ReadRoll(string barcode)
        {
            return _readRoll(RoutesManager.APIS_ReadRoll, barcode);
        }

        private static async Task<List<RollsWind>> _getRolls(string path)
        {
            var request = new RestRequest(path, Method.Get);
            return (await _execute<List<RollsWind>>(request)).Data;
        }

        private static async Task _readRoll(string path, string barcode)
        {
            var request = new RestRequest(path, Method.Post);
            // The barcode travels as a query parameter of the POST, not in a body.
            request.AddQueryParameter("barcode", barcode);
            await _execute<object>(request);
        }

        private static async Task<RestResponse<T>> _execute<T>(RestRequest request)
        {
            var client = new RestClient(new RestClientOptions(RoutesManager.Domain));
            RestResponse<T> response = await client.ExecuteAsync<T>(request);
            // Logging comes before the status check, so failed calls are logged too.
            await client.LogRequest(request, response);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                // A call that got no reply at all has status 0 in RestSharp, so it ends here as
                // well.
                throw new Exception($"Api Error {response.StatusCode} - {response.Content} {response.StatusDescription}");
            }

            return response;
        }
    }

    public class RoutesManager
    {
        /// <summary>
        /// Null when the key is missing, and each route then becomes just its path, such as
        /// "/GetRolls".
        /// </summary>
        public static string Domain { get { return AppSettings.GetValue("CyroNor.PMOne.Domain"); } }

        public static string GetRolls { get { return Domain + "/GetRolls"; } }

        public static string APIS_GetRolls { get { return Domain + "/APIS_GetRolls"; } }

        public static string ReadRoll { get { return Domain + "/ReadRoll"; } }

        public static string APIS_ReadRoll { get { return Domain + "/APIS_ReadRoll"; } }
    }
}
