/*
 * Sends bill-of-materials records to the Boms route. Create posts one model and returns the model
 * the server sends back. GetMany fetches a list narrowed by optional query-string filters. Each
 * method has a Try form that catches every exception and returns null.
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

namespace CyroNor.PRIVERIO.Requests.Boms
{
    public class Helper
    {
        public static async Task<BomObjectModel> Create(BomObjectModel objectModel)
        {
            var request = new RestRequest(RoutesManager.Boms, Method.Post);
            request.AddJsonBody(objectModel);
            var response = await PRIVERIOClient.Get().ExecuteAsync<BomObjectModel>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                // The message carries the status code, the raw body and the status description for
                // diagnosis.
                throw new PRIVERIOException(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            return response.Data;
        }
        public static async Task<BomObjectModel> TryCreate(BomObjectModel objectModel)
        {
            try
            {
                return await Create(objectModel);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// A null filter list sends an unfiltered request.
        /// </summary>
        public static async Task<List<BomObjectModel>> GetMany(List<RequestFilter> requestFilters = null)
        {
            var request = new RestRequest(RoutesManager.Boms, Method.Get);
            if (requestFilters != null)
            {
                foreach (RequestFilter filter in requestFilters)
                {
                    // Filters with a null or empty Value are skipped. For example, filters
                    // status=open and code="" produce only ?status=open.
                    if (!String.IsNullOrEmpty(filter.Value))
                    {
                        request.AddParameter(filter.Name, filter.Value, ParameterType.QueryString);
                    }
                }
            }
            // There is no status check here, so a failed request doesn't throw. The result is
            // whatever RestSharp deserialized, which may be null.
            var response = await PRIVERIOClient.Get().ExecuteAsync<List<BomObjectModel>>(request);
            return response.Data;
        }
        public static async Task<List<BomObjectModel>> TryGetMany(List<RequestFilter> requestFilters = null)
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
