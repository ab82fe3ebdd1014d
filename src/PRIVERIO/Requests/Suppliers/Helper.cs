using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using CyroNor.PRIVERIO;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using CyroNor.PRIVERIO.Objects;

namespace CyroNor.PRIVERIO.Requests.Suppliers
{
    /// <summary>
    /// Creates one supplier by posting the model as JSON to the Suppliers route and returns the
    /// server's reply as a SupplierObjectModel.
    /// </summary>
    public class Helper
    {
        public static async Task<SupplierObjectModel> Create(SupplierObjectModel objectModel)
        {
            var request = new RestRequest(RoutesManager.Suppliers, Method.Post);
            request.AddJsonBody(objectModel);
            var response = await PRIVERIOClient.Get().ExecuteAsync<SupplierObjectModel>(request);
            // Any status other than 200 throws, with the status code, raw body and description in
            // the message.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new PRIVERIOException(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            return response.Data;
        }
        /// <summary>
        /// Returns null on any exception, so a null result hides which failure occurred.
        /// </summary>
        public static async Task<SupplierObjectModel> TryCreate(SupplierObjectModel objectModel)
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
    }
}
