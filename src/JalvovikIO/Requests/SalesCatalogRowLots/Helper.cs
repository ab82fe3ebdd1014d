/*
 * Uploads sales-catalog row lots from the ERP database to a remote REST API and deletes single
 * lots there by remote id. The create path takes no argument: _buildBody runs one query with only
 * the context, and CreateMany posts its result to the SalesCatalogRowLot AddMany route in groups
 * from ChunkBy(500). Create just returns CreateMany's result, and each Try method maps any
 * exception to false. Every create call rereads the database and resends everything the query
 * returns.
 */
using CyroNor.JalvovikIO.Functions;
using ERP.Database;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Extensions;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace CyroNor.JalvovikIO.Requests.SalesCatalogRowLots
{
    public class Helper
    {
        /// <summary>
        /// There is no id to narrow the load, so every call posts whatever the query returns.
        /// </summary>
        public static async Task<bool> Create()
        {
            return await CreateMany();
        }
        public static async Task<bool> TryCreate()
        {
            try
            {
                return await Helper.Create();
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static async Task<bool> CreateMany()
        {
            List<JALVOVIKIO_GetSalesCatalogRowLotsResult> body;
            try
            {
                body = await Helper._buildBody();
            }
            catch (Exception ex)
            {
                // A JalvovikIOExceptions is rebuilt from its own Exceptions so its details
                // survive; any other error is wrapped with only its message.
                if (ex is JalvovikIOExceptions)
                {
                    throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions);
                }
                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }
            // An empty query result means no request is made and true is returned.
            if (body.Any<JALVOVIKIO_GetSalesCatalogRowLotsResult>())
            {
                foreach (List<JALVOVIKIO_GetSalesCatalogRowLotsResult> chunk in body.ChunkBy<JALVOVIKIO_GetSalesCatalogRowLotsResult>(500))
                {
                    RestRequest request = new RestRequest(RoutesManager.SalesCatalogRowLot + RoutesManager.AddMany, Method.Post);
                    request.AddJsonBody(chunk);
                    // This is awaited inside the loop, so groups go out strictly one after
                    // another.
                    RestResponse response = await JalvovikIOClient.Get().ExecuteAsync(request, default(CancellationToken));
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        // The first non-200 ends the upload; groups already sent are not undone
                        // here.
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", string.Format("{0} - {1} - {2}", response.StatusCode, response.Content, response.StatusDescription));
                    }
                }
            }
            return true;
        }
        public static async Task<bool> TryCreateMany()
        {
            bool flag;
            try
            {
                flag = await Helper.CreateMany();
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// Deletes the record whose remote solmelioId matches id; only a 200 response returns true.
        /// </summary>
        public static async Task<bool> Delete(int id)
        {
            // Delete(21), for example, targets "<SalesCatalogRowLot route>/solmelioId/21"; any
            // non-200 reply, 204 included, throws below.
            RestRequest request = new RestRequest(string.Format("{0}/solmelioId/{1}", RoutesManager.SalesCatalogRowLot, id), Method.Delete);
            RestResponse response = await JalvovikIOClient.Get().ExecuteAsync(request, default(CancellationToken));
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", string.Format("{0} - {1} - {2}", response.StatusCode, response.Content, response.StatusDescription));
            }
            return true;
        }
        public static async Task<bool> TryDelete(int id)
        {
            bool flag;
            try
            {
                flag = await Helper.Delete(id);
            }
            catch (Exception)
            {
                // Every failure, from a network exception to a non-200 reply, becomes false.
                flag = false;
            }
            return flag;
        }
        private static async Task<List<JALVOVIKIO_GetSalesCatalogRowLotsResult>> _buildBody()
        {
            List<JALVOVIKIO_GetSalesCatalogRowLotsResult> result;
            // The context is disposed right after the query, before CreateMany makes any HTTP
            // call.
            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;
                // The query gets only the context, with no id argument.
                result = await JalvovikIOFunctions.JALVOVIKIO_GetSalesCatalogRowLotsAsync(dbContext);
            }
            return result;
        }
    }
}
