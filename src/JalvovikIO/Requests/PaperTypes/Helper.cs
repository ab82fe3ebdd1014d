/*
 * Reads paper types from the ERP database and sends them to the JalvovikIO REST API, or deletes
 * one by id. _buildBody turns an id of 0 into null before calling JALVOVIKIO_GetPaperTypesAsync,
 * and CreateMany posts the returned rows in chunks to the AddMany route. Create(id) is CreateMany
 * for one id. Every public method either returns true or throws JalvovikIOExceptions, and each Try
 * variant converts any exception into false.
 */
namespace CyroNor.JalvovikIO.Requests.PaperTypes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;

    using CyroNor.JalvovikIO.Functions;

    using ERP.Database;
    using ERP.Domain;
    using ERP.Domain.Extensions;
    using ERP.Domain.Utilities.MathExtensions;

    using RestSharp;

    public class Helper
    {
        public static async Task<bool> Create(int id) => await CreateMany(id);

        public static async Task<bool> TryCreate(int id)
        {
            try
            {
                return await Create(id);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// With the default id of 0 every paper type is sent. Any other id sends only the rows the
        /// query returns for it.
        /// </summary>
        public static async Task<bool> CreateMany(int id = 0)
        {
            var jalvovikIOPaperTypesResults = default(List<JALVOVIKIO_GetPaperTypesResult>);

            try
            {
                // Errors while reading the database are rethrown as JalvovikIOExceptions, so
                // callers only need to handle one exception type.
                jalvovikIOPaperTypesResults = await _buildBody(id);
            }
            catch (Exception ex)
            {
                // An existing JalvovikIOExceptions is rebuilt from its Exceptions collection.
                // Other exceptions become "Error Building Body" and carry only their message.
                if (ex is JalvovikIOExceptions)
                {
                    throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions);
                }

                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }

            // When the query returns no rows, no request is made and true is still returned.
            if (jalvovikIOPaperTypesResults.Any())
            {
                // Chunks are posted in order. The first failed reply throws, leaving earlier
                // chunks on the server and the later ones unsent.
                foreach (var jalvovikIOPaperTypesResultChunk in jalvovikIOPaperTypesResults.ChunkBy(500))
                {
                    var createManyRequest = new RestRequest(RoutesManager.PaperTypes + RoutesManager.AddMany, Method.Post);

                    createManyRequest.AddJsonBody(jalvovikIOPaperTypesResultChunk);
                    var response = await JalvovikIOClient.Get().ExecuteAsync(createManyRequest);

                    // A reply counts as success only with 200 OK. Other codes, 2xx included, throw
                    // with the status, body and description joined.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                    }
                }
            }

            return true;
        }

        public static async Task<bool> TryCreateMany(int id = 0)
        {
            try
            {
                return await CreateMany(id);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The route is built from id without any check, so an id of 0 addresses solmelioId/0.
        /// </summary>
        public static async Task<bool> Delete(int id)
        {
            // The record is addressed by the ERP id under the solmelioId route.
            var request = new RestRequest($"{RoutesManager.PaperTypes}/solmelioId/{id}", Method.Delete);

            var response = await JalvovikIOClient.Get().ExecuteAsync(request);

            if (response.StatusCode != HttpStatusCode.OK)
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

        private static async Task<List<JALVOVIKIO_GetPaperTypesResult>> _buildBody(int id)
        {
            // The context lives only for this block, and the query is awaited inside it so that it
            // completes first. The default command timeout applies.
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;

                // The cast to int? makes the nullable IsNullOrZero extension usable. An id of 0
                // becomes null for the query, and a non-zero id is passed on, with
                // JALVOVIKIO_GetPaperTypesAsync doing the filtering.
                if (((int?)id).IsNullOrZero())
                {
                    return await JalvovikIOFunctions.JALVOVIKIO_GetPaperTypesAsync(dbContext, null);
                }

                return await JalvovikIOFunctions.JALVOVIKIO_GetPaperTypesAsync(dbContext, id);
            }
        }
    }
}
