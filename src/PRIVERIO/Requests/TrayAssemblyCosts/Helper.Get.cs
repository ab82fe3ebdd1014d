/*
 * Reads tray assembly costs from the service, either as a filtered list or as one record by id.
 * GetMany builds its query from RequestFilter pairs and returns the deserialized Data without
 * checking the status. Get throws PRIVERIOExceptions on any non-OK reply. The Try forms return
 * null on any exception.
 */
using CyroNor.PRIVERIO.Objects;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyroNor.PRIVERIO.Requests.TrayAssemblyCosts
{
    public partial class Helper
    {
        #region GetMany

        public static async Task<List<TrayAssemblyCostObjectModel>> GetMany(List<RequestFilter> requestFilters = null)
        {
            var request = new RestRequest(RoutesManager.TrayAssemblyCosts, Method.Get);

            // A null list, which is the default, sends the GET with no query string.
            if (requestFilters != null)
                foreach (var requestFilter in requestFilters)
                {
                    // Filters with empty or null values are dropped: (code, "A1") and (supplier,
                    // "") produce only ?code=A1.
                    if (!String.IsNullOrEmpty(requestFilter.Value))
                        request.AddParameter(requestFilter.Name, requestFilter.Value, ParameterType.QueryString);
                }



            var data = await PRIVERIOClient.Get().ExecuteAsync<List<TrayAssemblyCostObjectModel>>(request);

            // Data is returned whatever the status code.
            return data.Data;
        }

        public static async Task<List<TrayAssemblyCostObjectModel>> TryGetMany(List<RequestFilter> requestFilters = null)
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

        #endregion

        #region Get

        public static async Task<TrayAssemblyCostObjectModel> Get(string id)
        {
            // The id is appended to the path, so id 42 gives the trayassemblycosts route plus /42.
            var request = new RestRequest(RoutesManager.TrayAssemblyCosts + $"/{id}", Method.Get);

            var data = await PRIVERIOClient.Get().ExecuteAsync<TrayAssemblyCostObjectModel>(request);

            if (data.StatusCode != System.Net.HttpStatusCode.OK)
                throw new PRIVERIOExceptions(data.StatusCode, "Api Error", $"{data.StatusCode} - {data.Content} - {data.StatusDescription}");
            else
                return data.Data;
        }

        /// <summary>
        /// A non-OK reply and any other exception both become null.
        /// </summary>
        public static async Task<TrayAssemblyCostObjectModel> TryGet(string id)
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

        #endregion
    }
}
