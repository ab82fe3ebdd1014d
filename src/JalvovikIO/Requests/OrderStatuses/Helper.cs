/*
 * Copies order status rows from the ERP database to the JalvovikIO REST API and removes them
 * again. CreateMany and DeleteMany both start with _buildBody, which reads the order statuses
 * chosen by getClosed and keeps one id when id is non-zero. CreateMany posts the full rows in
 * chunks to the AddMany route, while DeleteMany posts only their ids, and Delete calls the
 * per-record route. Each public method returns true or throws JalvovikIOExceptions, and each Try
 * variant turns any exception into false.
 */
namespace CyroNor.JalvovikIO.Requests.OrderStatuses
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
        /// <summary>
        /// Creating a single record goes through CreateMany with the id, so one order status is
        /// still posted as an AddMany batch.
        /// </summary>
        public static async Task<bool> Create(bool getClosed, int id) => await CreateMany(getClosed, id);

        /// <summary>
        /// Returns false for any exception, whether it comes from the database read, the wrapping
        /// in CreateMany or a non-OK API reply.
        /// </summary>
        public static async Task<bool> TryCreate(bool getClosed, int id)
        {
            try
            {
                return await Create(getClosed, id);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task<bool> CreateMany(bool getClosed, int id = 0)
        {
            var jalvovikIOOrderStatusResults = default(List<JALVOVIKIO_GetOrderStatusResult>);

            try
            {
                // Errors while reading the database are rethrown as JalvovikIOExceptions, so
                // callers only need to handle one exception type.
                jalvovikIOOrderStatusResults = await _buildBody(getClosed, id);
            }
            catch (Exception ex)
            {
                // A JalvovikIOExceptions from _buildBody is rebuilt from its Exceptions
                // collection. Any other exception becomes a new one labelled "Error Building Body"
                // that keeps only the original message.
                if (ex is JalvovikIOExceptions)
                {
                    throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions);
                }

                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }

            // An empty result sends no request and the method still returns true.
            if (jalvovikIOOrderStatusResults.Any())
            {
                // Each chunk from ChunkBy(500) is a separate POST, sent in order. A failing chunk
                // throws and ends the loop, so chunks already sent stay on the server and the rest
                // are never sent.
                foreach (var jalvovikIOOrderStatusResultChunk in jalvovikIOOrderStatusResults.ChunkBy(500))
                {
                    var createManyRequest = new RestRequest(RoutesManager.OrderStatus + RoutesManager.AddMany, Method.Post);

                    createManyRequest.AddJsonBody(jalvovikIOOrderStatusResultChunk);
                    var response = await JalvovikIOClient.Get().ExecuteAsync(createManyRequest);

                    // Only 200 OK counts as success, so a 201 or 204 reply also throws. The
                    // message joins the status name, the body and the status description.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                    }
                }
            }

            return true;
        }

        public static async Task<bool> TryCreateMany(bool getClosed, int id = 0)
        {
            try
            {
                return await CreateMany(getClosed, id);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task<bool> Delete(bool getClosed, int id)
        {
            // Only the id reaches the request; the record is addressed by the ERP id under the
            // solmelioId route.
            var request = new RestRequest($"{RoutesManager.OrderStatus}/solmelioId/{id}", Method.Delete);

            var response = await JalvovikIOClient.Get().ExecuteAsync(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }

            return true;
        }

        public static async Task<bool> TryDelete(bool getClosed, int id)
        {
            try
            {
                return await Delete(getClosed, id);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Send the collection of id's to the app api rather than the entire dataset.
        public static async Task<bool> DeleteMany(bool getClosed, int id)
        {
            // Unlike CreateMany, this method neither chunks nor checks for an empty list: all
            // matching ids go in one body, and an empty list is still posted.
            var request = new RestRequest(RoutesManager.OrderStatus + RoutesManager.DeleteMany, Method.Post);
            var jalvovikIOOrderStatusResults = default(List<JALVOVIKIO_GetOrderStatusResult>);

            try
            {
                jalvovikIOOrderStatusResults = await _buildBody(getClosed, id);
            }
            catch (Exception ex)
            {
                if (ex is JalvovikIOExceptions)
                {
                    throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions);
                }

                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }

            // The body carries the id of each row from _buildBody, for example
            // {"matchingValues":[42]} when id is 42 and that row exists.
            request.AddJsonBody(
                new
                {
                    matchingValues = jalvovikIOOrderStatusResults.Select(x => x.id).ToList()
                });

            var response = await JalvovikIOClient.Get().ExecuteAsync<bool>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }

            return true;
        }

        public static async Task<bool> TryDeleteMany(bool getClosed, int id)
        {
            try
            {
                return await DeleteMany(getClosed, id);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static async Task<List<JALVOVIKIO_GetOrderStatusResult>> _buildBody(bool getClosed, int id)
        {
            // Each call opens a new context on the currently selected connection string and
            // disposes it at the end of the block. The query is awaited inside the block, so it
            // finishes before disposal.
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // The timeout is in seconds, so one command may run up to 9000 seconds, which is
                // two and a half hours. The other helpers leave the context's default in place.
                dbContext.Database.CommandTimeout = 9000;
                dbContext.Configuration.LazyLoadingEnabled = true;

                // The cast lets the nullable IsNullOrZero extension test a plain int. An id of 0,
                // the CreateMany default, returns every order status for getClosed. A non-zero id
                // fetches the same full set and then filters it in memory by x.id, which gives an
                // empty list when nothing matches.
                if (((int?)id).IsNullOrZero())
                {
                    return await JalvovikIOFunctions.JALVOVIKIO_GetOrderStatusAsync(dbContext, getClosed);
                }

                // A non-zero id keeps only that order status.
                return (await JalvovikIOFunctions.JALVOVIKIO_GetOrderStatusAsync(dbContext, getClosed)).Where(x => x.id == id).ToList();
            }
        }
    }
}
