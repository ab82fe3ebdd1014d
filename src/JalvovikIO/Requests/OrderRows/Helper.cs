/*
 * Loads order rows from the ERP database and posts them in chunks to the remote API's OrderRows
 * AddMany route, and deletes one remote order row by its ERP-side id. The getClosed flag travels
 * from Create or CreateMany through _buildBody into the order-row query function. That query runs
 * on a fresh context with a long command timeout. Errors while building the body are rethrown as
 * JalvovikIOExceptions, and any HTTP status other than 200 OK throws. The Try methods wrap their
 * counterparts and return false on any exception.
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

namespace CyroNor.JalvovikIO.Requests.OrderRows
{
    public class Helper
    {
        #region Create

        public static async Task<bool> Create(bool getClosed, int id)
        {
            // Create only forwards its arguments in the same order, so it behaves exactly like
            // CreateMany with an explicit id.
            return await CreateMany(getClosed, id);
        }

        public static async Task<bool> TryCreate(bool getClosed, int id)
        {
            try
            {
                // Any exception from Create, whether a build error or an API error, is reported as
                // false.
                return await Helper.Create(getClosed, id);
            }
            catch (Exception)
            {
                return false;
            }
        }


        public static async Task<bool> CreateMany(bool getClosed, int id = 0)
        {
            var bodyRow = new List<JALVOVIKIO_GetOrderRowsResult>();
            try
            {
                // The argument order flips here: CreateMany takes (getClosed, id), but _buildBody
                // takes (id, getClosed). Both are passed by position, so swapping them by mistake
                // would not compile only because the types differ.
                bodyRow = await _buildBody(id, getClosed);
            }
            catch (Exception e)
            {
                // Build failures are rewrapped as JalvovikIOExceptions, keeping the inner
                // exception list when there is one, so callers catch a single type.
                if (e is JalvovikIOExceptions)
                    throw new JalvovikIOExceptions((e as JalvovikIOExceptions).Exceptions);
                else
                    throw new JalvovikIOExceptions("Error Building Body", e.Message);
            }

            // An empty result sends no request and still returns true.
            if (bodyRow.Any())
                foreach (var bodyRowChunked in bodyRow.ChunkBy(500))
                {
                    var request = new RestRequest($"{RoutesManager.OrderRows}{RoutesManager.AddMany}", Method.Post);
                    request.AddJsonBody(bodyRowChunked);

                    // Chunks are sent one after another. A non-OK status on any chunk throws, so
                    // the chunks before it remain posted and the later ones are skipped.
                    var response = await JalvovikIOClient.Get().ExecuteAsync(request);
                    if (response.StatusCode != HttpStatusCode.OK)
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                }
            return true;
        }

        public static async Task<bool> TryCreateMany(bool getClosed, int id = 0)
        {
            try
            {
                // Swallows every exception from CreateMany, so a failed build and a failed upload
                // both show up only as false.
                return await Helper.CreateMany(getClosed, id);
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
            var request = new RestRequest($"{RoutesManager.OrderRows}/solmelioId/{id}", Method.Delete);

            var response = await JalvovikIOClient.Get().ExecuteAsync(request);
            // Only 200 OK is accepted here; any other code throws with the status, body and
            // description in the message.
            if (response.StatusCode != HttpStatusCode.OK)
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            return true;
        }

        public static async Task<bool> TryDelete(int id)
        {
            try
            {
                // Any exception, including a non-OK response from Delete, becomes false.
                return await Helper.Delete(id);
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        private static async Task<List<JALVOVIKIO_GetOrderRowsResult>> _buildBody(int id, bool getClosed)
        {
            // The context lives only for this block, so the query is awaited inside it before the
            // context is disposed.
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;
                // Entity Framework reads CommandTimeout in seconds, so 9000 lets a command run for
                // up to 2.5 hours before it times out.
                dbContext.Database.CommandTimeout = 9000;

                if (!MathExtensions.IsNullOrZero(id))
                    return await JalvovikIOFunctions.JALVOVIKIO_GetOrderRowsAsync(dbContext, getClosed);
                else
                    return await JalvovikIOFunctions.JALVOVIKIO_GetOrderRowsAsync(dbContext, getClosed);
            }
        }
    }
}
