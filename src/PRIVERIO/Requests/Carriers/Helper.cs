/*
 * Bulk-creates carriers and queries them on the Carriers route. CreateMany posts a whole list to
 * the addmany sub-route and returns the list from the reply. GetMany reads a filtered list. Both
 * have Try forms that turn any exception into null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using CyroNor.PRIVERIO;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using CyroNor.PRIVERIO.Objects;

namespace CyroNor.PRIVERIO.Requests.Carriers
{
    public class Helper
    {
        public static async Task<List<CarrierObjectModel>> CreateMany(List<CarrierObjectModel> objectModels)
        {
            // All models travel in one request as a single JSON array, so the list is created
            // through one call rather than one call per carrier.
            var request = new RestRequest($"{RoutesManager.Carriers}/addmany", Method.Post);
            request.AddJsonBody(objectModels);
            var response = await PRIVERIOClient.Get().ExecuteAsync<List<CarrierObjectModel>>(request);
            // Any status other than 200 throws with the code, body and description.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new PRIVERIOException(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            return response.Data;
        }
        public static async Task<List<CarrierObjectModel>> TryCreateMany(List<CarrierObjectModel> objectModels)
        {
            try
            {
                return await CreateMany(objectModels);
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static async Task<List<CarrierObjectModel>> GetMany(List<RequestFilter> requestFilters = null)
        {
            // Without filters, this GET asks the route for every carrier.
            var request = new RestRequest(RoutesManager.Carriers, Method.Get);
            if (requestFilters != null)
            {
                foreach (RequestFilter filter in requestFilters)
                {
                    // A filter with an empty Value is dropped rather than sent as name= with
                    // nothing after it.
                    if (!String.IsNullOrEmpty(filter.Value))
                    {
                        request.AddParameter(filter.Name, filter.Value, ParameterType.QueryString);
                    }
                }
            }
            // Unlike CreateMany, there is no status check; a failed call returns the deserialized
            // Data, possibly null, instead of throwing.
            var response = await PRIVERIOClient.Get().ExecuteAsync<List<CarrierObjectModel>>(request);
            return response.Data;
        }
        public static async Task<List<CarrierObjectModel>> TryGetMany(List<RequestFilter> requestFilters = null)
        {
            try
            {
                return await GetMany(requestFilters);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
