/*
 * Creates one product by posting the model as JSON to the Products route and returns the model the
 * server sends back. Create throws on any status other than 200, and TryCreate catches every
 * exception and returns null instead.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using CyroNor.PRIVERIO;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using CyroNor.PRIVERIO.Objects;

namespace CyroNor.PRIVERIO.Requests.Products
{
    public class Helper
    {
        public static async Task<ProductObjectModel> Create(ProductObjectModel objectModel)
        {
            var request = new RestRequest(RoutesManager.Products, Method.Post);
            request.AddJsonBody(objectModel);
            var response = await PRIVERIOClient.Get().ExecuteAsync<ProductObjectModel>(request);
            // Only 200 counts as success; 201 or any other code throws with the body in the
            // message.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new PRIVERIOException(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            return response.Data;
        }
        public static async Task<ProductObjectModel> TryCreate(ProductObjectModel objectModel)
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
