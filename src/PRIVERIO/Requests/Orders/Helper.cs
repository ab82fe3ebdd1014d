/*
 * Posts single orders to the Orders route and lists orders with optional query filters. Create
 * throws on any status other than 200, while GetMany returns the deserialized data without
 * checking the status. TryCreate and TryGetMany catch every exception and return null.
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

namespace CyroNor.PRIVERIO.Requests.Orders
{
    public class Helper
    {
        public static async Task<OrderObjectModel> Create(OrderObjectModel objectModel)
        {
            var request = new RestRequest(RoutesManager.Orders, Method.Post);
            request.AddJsonBody(objectModel);
            // The reply is deserialized as an OrderObjectModel, so the caller gets the server's
            // version of the order.
            var response = await PRIVERIOClient.Get().ExecuteAsync<OrderObjectModel>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                // The message includes the status, raw body and description.
                throw new PRIVERIOException(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            return response.Data;
        }
        public static async Task<OrderObjectModel> TryCreate(OrderObjectModel objectModel)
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
        public static async Task<List<OrderObjectModel>> GetMany(List<RequestFilter> requestFilters = null)
        {
            var request = new RestRequest(RoutesManager.Orders, Method.Get);
            if (requestFilters != null)
            {
                foreach (RequestFilter filter in requestFilters)
                {
                    // Filters whose Value is null or empty are left off the query string.
                    if (!String.IsNullOrEmpty(filter.Value))
                    {
                        request.AddParameter(filter.Name, filter.Value, ParameterType.QueryString);
                    }
                }
            }
            // A non-200 reply does not throw here; Data is returned as RestSharp filled it.
            var response = await PRIVERIOClient.Get().ExecuteAsync<List<OrderObjectModel>>(request);
            return response.Data;
        }
        public static async Task<List<OrderObjectModel>> TryGetMany(List<RequestFilter> requestFilters = null)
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
