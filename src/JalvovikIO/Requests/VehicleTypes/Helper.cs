/*
 * Pushes vehicle types from the ERP database to the portal. _buildBody loads the rows through a
 * database function, either for one id or, with id 0, with a null filter. CreateMany posts the
 * rows in chunks of 500 to the addmany route. Delete removes one type by its ERP id. The plain
 * methods throw JalvovikIOExceptions on failure, while each Try variant turns any exception into
 * false.
 */
using ERP.Database;
using ERP.Domain.Extensions;
using CyroNor.JalvovikIO.Functions;
using RestSharp;
using System.Net;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Domain.Components;
using ERP.Domain.DatabaseContextManager;
using CyroNor.JalvovikIO.Serialization.DataModels;
using CyroNor.JalvovikIO.Serialization.ObjectModels;

namespace CyroNor.JalvovikIO.Requests.VehicleTypes
{
    public class Helper
    {
        /// <summary>
        /// Behaves exactly like CreateMany for the given id.
        /// </summary>
        public static async Task<bool> Create(int id)
        {
            return await CreateMany(id);
        }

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

        public static async Task<bool> CreateMany(int id = 0)
        {
            var body = new List<JALVOVIKIO_GetVehicleTypesResult>();
            try
            {
                body = await _buildBody(id);
            }
            catch (Exception e)
            {
                // Rethrows an aggregate of API errors as-is and wraps any other error, so callers
                // only ever see JalvovikIOExceptions.
                if (e is JalvovikIOExceptions)
                {
                    throw new JalvovikIOExceptions((e as JalvovikIOExceptions).Exceptions);
                }
                else
                {
                    throw new JalvovikIOExceptions("Error Building Body", e.Message);
                }
            }

            // With no rows, no request is sent and the method still returns true.
            if (body.Any())
            {
                var chunks = body.ChunkBy(500);
                foreach (var chunk in chunks)
                {
                    // Each chunk is one POST to the addmany route with the chunk as its JSON array
                    // body.
                    var request = new RestRequest($"{RoutesManager.VehicleTypes}{RoutesManager.AddMany}", Method.Post)
                        .AddJsonBody(chunk);
                    // Get builds a new client for each chunk, so a token renewed by the
                    // interceptor during one chunk is sent with the next.
                    var response = await JalvovikIOClient.Get().ExecuteAsync(request);

                    // Only 200 counts as success, so any other reply throws, including other 2xx
                    // codes. Chunks posted before the failing one stay posted, and the remaining
                    // chunks are not sent.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        // The text has the form status, body and status description joined by " -
                        // ", for example BadRequest - <body> - Bad Request.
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

        public static async Task<bool> Delete(int id)
        {
            // Deletes by the ERP id (solmelioId), not by the portal's own id.
            var request = new RestRequest($"{RoutesManager.VehicleTypes}/solmelioId/{id}", Method.Delete);
            var response = await JalvovikIOClient.Get().ExecuteAsync(request);

            // Any reply other than 200 throws, with the same message layout as CreateMany.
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

        /// <summary>
        /// The context is disposed when the block ends, after the awaited query has returned its
        /// list.
        /// </summary>
        private static async Task<List<JALVOVIKIO_GetVehicleTypesResult>> _buildBody(int id)
        {
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;
                // The cast lets IsNullOrZero treat id 0 as "no filter", so 0 passes null to the
                // function. Any other value, negative ones included, is passed as the id.
                if (!((int?)id).IsNullOrZero())
                {
                    return await JalvovikIOFunctions.JALVOVIKIO_GetVehicleTypesAsync(dbContext, id);
                }
                return await JalvovikIOFunctions.JALVOVIKIO_GetVehicleTypesAsync(dbContext, null);
            }
        }
    }
}
