/*
 * Pushes sales catalog rows read from the ERP database to the remote service, and deletes single
 * rows there by id. Creation takes no id, so _buildBody runs the sales catalog rows query with the
 * context as its only argument. The rows are then split with ChunkBy(500), and each chunk is
 * posted to the add-many route. Create simply calls CreateMany, and each Try method calls its
 * partner and turns any exception into false.
 */
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Extensions.ListExtensions;
using ERP.Domain.Utilities.MathExtensions;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyroNor.JalvovikIO.Functions;

namespace CyroNor.JalvovikIO.Requests.SalesCatalogRows
{
    public class Helper
    {

        /// <summary>
        /// Takes no id, so it cannot narrow the query; it does exactly what CreateMany does.
        /// </summary>
        public static async Task<bool> Create()
        {
            return await CreateMany();
        }

        public static async Task<bool> TryCreate()
        {

            try
            {
                return await Create();
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Returns true when every chunk got 200 OK, or when the query yields no rows and nothing
        /// is sent. It never returns false; every failure is thrown.
        /// </summary>
        public static async Task<bool> CreateMany()
        {
            List<JALVOVIKIO_GetSalesCatalogRowsResult> data;

            try
            {
                data = await _buildBody();

            }
            catch (Exception e)
            {

                // Rewraps the exception so build failures always surface as JalvovikIOExceptions.
                if (e is JalvovikIOExceptions)
                    throw new JalvovikIOExceptions((e as JalvovikIOExceptions).Exceptions);

                // Only e.Message is passed on, so the original exception type and stack trace do
                // not reach the caller.
                throw new JalvovikIOExceptions("Error Building Body", e.Message);
            }

            if (data.Any())
            {


                var dataChunks = data.ChunkBy(500);

                // Chunks are sent one after another. The first response other than 200, including
                // other 2xx codes, throws, so earlier chunks stay posted and later ones are never
                // sent.
                foreach (var item in dataChunks)
                {
                    var request = new RestRequest(RoutesManager.SalesCatalogRow + RoutesManager.AddMany, Method.Post);
                    request.AddJsonBody(item);
                    var response = await JalvovikIOClient.Get().ExecuteAsync(request);
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                    }


                }

            }

            return true;
        }

        /// <summary>
        /// Every exception is swallowed, so a false result cannot tell a database error from an API
        /// error.
        /// </summary>
        public static async Task<bool> TryCreateMany()
        {
            try
            {
                return await CreateMany();
            }
            catch (Exception)
            {
                return false;
            }
        }


        public static async Task<bool> Delete(int id)
        {
            // Unlike creation, deletion does take an id, which goes into the path after
            // solmelioId.
            var request = new RestRequest($"{RoutesManager.SalesCatalogRow}/solmelioId/{id}", Method.Delete);

            var response = await JalvovikIOClient.Get().ExecuteAsync(request);

            // Only 200 OK counts as success, so the method either returns true or throws with the
            // status, body and description.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            return true;
        }

        public static async Task<bool> TryDelete(int id)
        {
            try
            {
                return await Delete(id);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static async Task<List<JALVOVIKIO_GetSalesCatalogRowsResult>> _buildBody()
        {
            // The query is awaited inside the using block, so the context is disposed only after
            // the result list is ready.
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;

                return await CyroNor.JalvovikIO.Functions.JalvovikIOFunctions.JALVOVIKIO_GetSalesCatalogRowsAsync(dbContext);
            }
        }

    }
}
