/*
 * Sends tray assembly costs to the service in single, batch async and batch sync forms. Each
 * throwing method builds a POST with the model serialized as the JSON body and runs it on the
 * client from PRIVERIOClient.Get(). It returns the deserialized reply only on 200 OK and throws
 * PRIVERIOExceptions on any other status. Each Try twin calls its partner and swaps any exception
 * for null, so callers lose the error details. Api.TryCreateTrayAssemblyCost and
 * TryCreateManyTrayAssemblyCost call the throwing versions through their logging wrapper.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyroNor.PRIVERIO.Requests.TrayAssemblyCosts
{
    public partial class Helper
    {
        #region Create

        /// <summary>
        /// Posts one cost; any status other than 200 OK, including 201, throws PRIVERIOExceptions
        /// with status, body and description.
        /// </summary>
        public static async Task<TrayAssemblyCostObjectModel> Create(TrayAssemblyCostObjectModel objectModel)
        {
            var request = new RestRequest(RoutesManager.TrayAssemblyCosts, Method.Post);
            request.AddJsonBody(objectModel);

            // The reply body is deserialized into the model type, and the status check below
            // decides whether that Data is returned.
            var response = await PRIVERIOClient.Get().ExecuteAsync<TrayAssemblyCostObjectModel>(request);

            // The message joins the status, the raw body and the description, such as "BadRequest
            // - {...} - <description>", and Api stores it as the error text.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new PRIVERIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            else
                return response.Data;
        }

        /// <summary>
        /// Returns null both on a non-OK status and on any other exception, so a null here does not
        /// say which one happened.
        /// </summary>
        public static async Task<TrayAssemblyCostObjectModel> TryCreate(TrayAssemblyCostObjectModel objectModel)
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

        #endregion

        #region CreateMany

        public static async Task<List<TrayAssemblyCostObjectModel>> CreateMany(List<TrayAssemblyCostObjectModel> objectModels)
        {
            // Targets the batch route, which is the resource route plus /addmany, and sends the
            // whole list as one JSON array.
            var request = new RestRequest(RoutesManager.TrayAssemblyCosts + RoutesManager.AddMany, Method.Post);

            request.AddJsonBody(objectModels);

            var response = await PRIVERIOClient.Get().ExecuteAsync<List<TrayAssemblyCostObjectModel>>(request);

            // A non-OK reply fails the whole batch, and no partial list is returned.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new PRIVERIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            else
                return response.Data;
        }

        public static async Task<List<TrayAssemblyCostObjectModel>> TryCreateMany(List<TrayAssemblyCostObjectModel> objectModels)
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

        /// <summary>
        /// Blocking version of CreateMany that uses Execute, with the same route, body and status
        /// rule.
        /// </summary>
        public static List<TrayAssemblyCostObjectModel> CreateManySync(List<TrayAssemblyCostObjectModel> objectModels)
        {
            var request = new RestRequest(RoutesManager.TrayAssemblyCosts + RoutesManager.AddMany, Method.Post);

            request.AddJsonBody(objectModels);

            var response = PRIVERIOClient.Get().Execute<List<TrayAssemblyCostObjectModel>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new PRIVERIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            else
                return response.Data;
        }

        /// <summary>
        /// Blocking twin of TryCreateMany; any exception becomes null.
        /// </summary>
        public static List<TrayAssemblyCostObjectModel> TryCreateManySync(List<TrayAssemblyCostObjectModel> objectModels)
        {
            try
            {
                return CreateManySync(objectModels);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
