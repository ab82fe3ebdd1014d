/*
 * Reads machine rows from the ERP database and posts them to the remote API in batches, and
 * deletes one remote machine by its ERP-side id. CreateMany calls _buildBody, which opens its own
 * database context and runs the machine query, then posts each chunk of the result to the Machines
 * AddMany route. Create forwards to CreateMany with a single id. Each Try method calls its
 * counterpart and turns any exception into false. Every HTTP call goes through
 * JalvovikIOClient.Get() and treats any status other than 200 OK as an error.
 */
using CyroNor.JalvovikIO.Functions;
using CyroNor.JalvovikIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Extensions;
using ERP.Domain.Utilities.MathExtensions;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace CyroNor.JalvovikIO.Requests.Machines
{
    public class Helper
    {
        #region Create

        public static async Task<bool> Create(int id)
        {
            // Create has no path of its own: the id goes straight to CreateMany, so Create(0)
            // sends the same batch as CreateMany() called with its default.
            return await CreateMany(id);
        }

        public static async Task<bool> TryCreate(int id)
        {
            try
            {
                // Any exception from Create is swallowed here, including a JalvovikIOExceptions
                // that carries an HTTP status, so the caller only sees false.
                return await Helper.Create(id);
            }
            catch (Exception)
            {
                return false;
            }
        }


        public static async Task<bool> CreateMany(int id = 0)
        {
            var bodyRow = new List<JALVOVIKIO_GetMachinesResult>();
            try
            {
                bodyRow = await _buildBody(id);
            }
            catch (Exception e)
            {
                // Build failures are rewrapped as JalvovikIOExceptions, keeping the inner
                // exception list when there is one.
                if (e is JalvovikIOExceptions)
                    throw new JalvovikIOExceptions((e as JalvovikIOExceptions).Exceptions);
                else
                    throw new JalvovikIOExceptions("Error Building Body", e.Message);
            }

            // When the query returns no rows, no request is sent and the method still returns
            // true.
            if (bodyRow.Any())
                foreach (var bodyRowChunked in bodyRow.ChunkBy(500))
                {
                    var request = new RestRequest($"{RoutesManager.Machines}{RoutesManager.AddMany}", Method.Post);
                    request.AddJsonBody(bodyRowChunked);

                    // Each chunk from ChunkBy(500) is posted and awaited before the next one is
                    // sent. A non-OK status on one chunk throws, so chunks already sent stay
                    // posted and the remaining chunks are never sent.
                    var response = await JalvovikIOClient.Get().ExecuteAsync(request);
                    if (response.StatusCode != HttpStatusCode.OK)
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                }
            return true;
        }

        public static async Task<bool> TryCreateMany(int id = 0)
        {
            try
            {
                return await Helper.CreateMany(id);
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Delete


        /// <summary>
        /// Deletes by the ERP-side id through the solmelioId subroute.
        /// </summary>
        public static async Task<bool> Delete(int id)
        {
            var request = new RestRequest($"{RoutesManager.Machines}/solmelioId/{id}", Method.Delete);

            var response = await JalvovikIOClient.Get().ExecuteAsync(request);
            // Only 200 OK counts as success; any other code throws with the status, body and
            // description joined into the message.
            if (response.StatusCode != HttpStatusCode.OK)
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            return true;
        }

        public static async Task<bool> TryDelete(int id)
        {
            try
            {
                return await Helper.Delete(id);
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        private static async Task<List<JALVOVIKIO_GetMachinesResult>> _buildBody(int id)
        {
            // The context is disposed when the using block ends, so each branch awaits the query
            // inside the block rather than returning the unfinished task.
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;
                // A nonzero id is passed to the query function; zero, which is CreateMany's
                // default, passes null instead.
                if (!MathExtensions.IsNullOrZero(id))
                    return await JalvovikIOFunctions.JALVOVIKIO_GetMachinesAsync(dbContext, id);
                else
                    return await JalvovikIOFunctions.JALVOVIKIO_GetMachinesAsync(dbContext, null);
            }
        }
    }
}
