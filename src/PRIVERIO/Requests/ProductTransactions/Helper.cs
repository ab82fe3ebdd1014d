/*
 * Manages product transactions on the ProductTransactions route: create one (awaitable or
 * blocking), list with filters, read by id, and delete by id. Create, Get and Delete throw on any
 * status other than 200, while GetMany returns the deserialized list without checking the status.
 * Every operation has a Try form that catches all exceptions and returns null.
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

namespace CyroNor.PRIVERIO.Requests.ProductTransactions
{
    public class Helper
    {
        public static async Task<ProductTransactionObjectModel> Create(ProductTransactionObjectModel objectModel)
        {
            var request = new RestRequest(RoutesManager.ProductTransactions, Method.Post);
            request.AddJsonBody(objectModel);
            // The reply is read back as the created transaction.
            var response = await PRIVERIOClient.Get().ExecuteAsync<ProductTransactionObjectModel>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new PRIVERIOException(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            return response.Data;
        }
        public static async Task<ProductTransactionObjectModel> TryCreate(ProductTransactionObjectModel objectModel)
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
        /// Mirrors Create with the blocking Execute, for callers that can't await.
        /// </summary>
        public static ProductTransactionObjectModel CreateSync(ProductTransactionObjectModel objectModel)
        {
            var request = new RestRequest(RoutesManager.ProductTransactions, Method.Post);
            request.AddJsonBody(objectModel);
            // This call holds the calling thread until the server answers.
            var response = PRIVERIOClient.Get().Execute<ProductTransactionObjectModel>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new PRIVERIOException(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            return response.Data;
        }
        /// <summary>
        /// A null result means any failure: a non-200 status, a transport error or something else.
        /// </summary>
        public static ProductTransactionObjectModel TryCreateSync(ProductTransactionObjectModel objectModel)
        {
            try
            {
                return CreateSync(objectModel);
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static async Task<List<ProductTransactionObjectModel>> GetMany(List<RequestFilter> requestFilters = null)
        {
            // Null filters send an unfiltered GET on the route.
            var request = new RestRequest(RoutesManager.ProductTransactions, Method.Get);
            if (requestFilters != null)
            {
                foreach (RequestFilter filter in requestFilters)
                {
                    // For example, filters product=42 and date="" produce ?product=42.
                    if (!String.IsNullOrEmpty(filter.Value))
                    {
                        request.AddParameter(filter.Name, filter.Value, ParameterType.QueryString);
                    }
                }
            }
            // There is no status check, so failures give whatever Data RestSharp produced rather
            // than an exception.
            var response = await PRIVERIOClient.Get().ExecuteAsync<List<ProductTransactionObjectModel>>(request);
            return response.Data;
        }
        public static async Task<List<ProductTransactionObjectModel>> TryGetMany(List<RequestFilter> requestFilters = null)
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
        public static async Task<ProductTransactionObjectModel> Get(string id)
        {
            // The id becomes the last path segment; a null id leaves only a trailing slash.
            var request = new RestRequest($"{RoutesManager.ProductTransactions}/{id}", Method.Get);
            var response = await PRIVERIOClient.Get().ExecuteAsync<ProductTransactionObjectModel>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new PRIVERIOException(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            return response.Data;
        }
        public static async Task<ProductTransactionObjectModel> TryGet(string id)
        {
            try
            {
                return await Get(id);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Success is decided by the status alone, and the deserialized body is never read. The
        /// method returns true on 200 and throws otherwise, so it never returns false.
        /// </summary>
        public static async Task<Boolean> Delete(string id)
        {
            var request = new RestRequest($"{RoutesManager.ProductTransactions}/{id}", Method.Delete);
            var response = await PRIVERIOClient.Get().ExecuteAsync<Boolean>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new PRIVERIOException(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            return true;
        }
        /// <summary>
        /// The nullable result separates success (true) from any failure (null). False is never
        /// produced, because Delete only returns true or throws.
        /// </summary>
        public static async Task<Boolean?> TryDelete(string id)
        {
            try
            {
                return await Delete(id);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
