/*
 * Sends the outbound product transaction rows read from the ERP database to the JalvovikIO REST
 * API, and deletes single rows by id. _buildBody reads the whole set on a new context, and
 * CreateMany posts it in chunks to the AddMany route. Create simply calls CreateMany, so it posts
 * everything rather than one row. Public methods return true or throw JalvovikIOExceptions, and
 * each Try variant turns any exception into false.
 */
namespace CyroNor.JalvovikIO.Requests.OutboundProductTransactionRows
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
        public static async Task<bool> Create() => await CreateMany();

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

        public static async Task<bool> CreateMany()
        {
            var jalvovikIOOutboundProductTransactionRowsResults = default(List<JALVOVIKIO_GetOutboundProductTransactionRowsResult>);

            try
            {
                // Errors while reading the database are rethrown as JalvovikIOExceptions, so
                // callers only need to handle one exception type.
                jalvovikIOOutboundProductTransactionRowsResults = await _buildBody();
            }
            catch (Exception ex)
            {
                // An exception that is already a JalvovikIOExceptions is rebuilt from its
                // Exceptions collection. Anything else is wrapped as "Error Building Body" and
                // keeps only its message.
                if (ex is JalvovikIOExceptions)
                {
                    throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions);
                }

                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }

            // No request is made for an empty result, and the method still reports true.
            if (jalvovikIOOutboundProductTransactionRowsResults.Any())
            {
                // Chunks are sent one after another. The first non-OK reply throws, so earlier
                // chunks stay posted and later ones are never sent.
                foreach (var jalvovikIOOutboundProductTransactionRowsResultChunk in jalvovikIOOutboundProductTransactionRowsResults.ChunkBy(500))
                {
                    var createManyRequest = new RestRequest(RoutesManager.OutboundProductTransactionRows + RoutesManager.AddMany, Method.Post);

                    createManyRequest.AddJsonBody(jalvovikIOOutboundProductTransactionRowsResultChunk);
                    var response = await JalvovikIOClient.Get().ExecuteAsync(createManyRequest);

                    // Any status other than 200 OK throws, including other 2xx codes. The status,
                    // body and description are joined in one message.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                    }
                }
            }

            return true;
        }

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

        /// <summary>
        /// The id goes into the route unchanged, so an id of 0 addresses solmelioId/0.
        /// </summary>
        public static async Task<bool> Delete(int id)
        {
            // The row is addressed by the ERP id under the solmelioId route.
            var request = new RestRequest($"{RoutesManager.OutboundProductTransactionRows}/solmelioId/{id}", Method.Delete);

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

        private static async Task<List<JALVOVIKIO_GetOutboundProductTransactionRowsResult>> _buildBody()
        {
            // No CommandTimeout is set here, so the context's default applies. The query is
            // awaited before the context is disposed.
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;

                // Only the context is passed, so this read does no narrowing by id.
                return await JalvovikIOFunctions.JALVOVIKIO_GetOutboundProductTransactionRowsAsync(dbContext);
            }
        }
    }
}
