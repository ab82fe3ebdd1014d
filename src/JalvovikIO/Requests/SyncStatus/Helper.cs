/*
 * Opens and closes a sync run on the remote service. Start posts to the start route and returns
 * the string the service sends back. That string is then given to Stop as the id in the stop path,
 * along with the list of action results. Both throw a plain Exception on any status other than
 * 200, and their Try forms return null or false instead.
 */
using CyroNor.JalvovikIO.Functions;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ERP.Domain.Helpers;
using System.Net;
using ERP.Domain;

namespace CyroNor.JalvovikIO.Requests.SyncStatus
{
    public class Helper
    {

        public static async Task<string> Start()
        {
            // No tenant header is added here, unlike in Stop.
            var request = new RestRequest(RoutesManager.SyncStatus + "/start", Method.Post);
            var response = await JalvovikIOClient.Get().ExecuteAsync<string>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception("Some Error Occured " + response.Content + " " + response.StatusDescription);
            }

            // This is the deserialized response body, which callers pass back to Stop as its id.
            return response.Data;
        }

        public static async Task<string> TryStart()
        {
            try
            {
                return await Start();
            }
            catch (Exception)
            {
                // Null is the only failure signal here, so a caller has to check for null before
                // calling Stop.
                return null;
            }
        }


        public static async Task<bool> Stop(string id, List<SyncStatusRequest> data)
        {
            // The id is joined into the path as given, for example id abc gives the route followed
            // by /abc/stop.
            var request = new RestRequest(RoutesManager.SyncStatus + "/" + id + "/stop", Method.Post);

            // The tenant id is the fixed prefix "jalvovik" followed by the current company code,
            // for example company code 12 gives "jalvovik12".
            request.AddHeader("X-TENANT-ID", "jalvovik" + TrayAssemblyHelper.CompanyCode);
            // The list is sent wrapped in an object with a single data property.
            request.AddBody(new { data = data });

            var response = await JalvovikIOClient.Get().ExecuteAsync<bool>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception("Some Error Occured " + response.Content + " " + response.StatusDescription);
            }

            // Returns the service's own boolean, so a 200 response can still give false.
            return response.Data;
        }

        public static async Task<bool> TryStop(string id, List<SyncStatusRequest> data)
        {
            try
            {
                return await Stop(id, data);
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
