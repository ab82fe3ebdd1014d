/*
 * Creates customers in bulk and reads them on the Customers route, either one customer by code or
 * a filtered list. CreateMany posts the whole list to the addmany sub-route in a single request.
 * Create and Get throw on any non-200 reply, while GetMany returns whatever was deserialized. Each
 * method has a Try form that swallows exceptions and returns null.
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

namespace CyroNor.PRIVERIO.Requests.Customers
{
    public class Helper
    {
        public static async Task<List<CustomerObjectModel>> CreateMany(List<CustomerObjectModel> objectModels)
        {
            // The whole list is sent as one JSON array in a single POST.
            var request = new RestRequest($"{RoutesManager.Customers}/addmany", Method.Post);
            request.AddJsonBody(objectModels);
            var response = await PRIVERIOClient.Get().ExecuteAsync<List<CustomerObjectModel>>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new PRIVERIOException(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            return response.Data;
        }
        public static async Task<List<CustomerObjectModel>> TryCreateMany(List<CustomerObjectModel> objectModels)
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
        public static async Task<CustomerObjectModel> Get(string code)
        {
            // The code becomes the last path segment; a null or empty code yields the bare route
            // followed by a slash.
            var request = new RestRequest($"{RoutesManager.Customers}/{code}", Method.Get);
            var response = await PRIVERIOClient.Get().ExecuteAsync<CustomerObjectModel>(request);
            // A missing customer or any other non-200 reply throws here; TryGet maps that to null.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new PRIVERIOException(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            return response.Data;
        }
        public static async Task<CustomerObjectModel> TryGet(string code)
        {
            try
            {
                return await Get(code);
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static async Task<List<CustomerObjectModel>> GetMany(List<RequestFilter> requestFilters = null)
        {
            var request = new RestRequest(RoutesManager.Customers, Method.Get);
            if (requestFilters != null)
            {
                foreach (RequestFilter filter in requestFilters)
                {
                    // For example, filters name=Acme and city=null produce ?name=Acme, because
                    // null and empty values are skipped.
                    if (!String.IsNullOrEmpty(filter.Value))
                    {
                        request.AddParameter(filter.Name, filter.Value, ParameterType.QueryString);
                    }
                }
            }
            // There is no status check, so errors surface only as a null or partly filled result.
            var response = await PRIVERIOClient.Get().ExecuteAsync<List<CustomerObjectModel>>(request);
            return response.Data;
        }
        public static async Task<List<CustomerObjectModel>> TryGetMany(List<RequestFilter> requestFilters = null)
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
