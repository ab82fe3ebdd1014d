/*
 * Copies quality rows from the ERP database to a remote REST API and deletes them there by remote
 * id. CreateMany drives the work: it reads the rows through _buildBody, wrapping any read error in
 * JalvovikIOExceptions, then posts them to the Qualities AddMany route in the groups ChunkBy(500)
 * returns. Create is only a pass-through to CreateMany, and Delete stands alone with one DELETE
 * request. The Try variants swallow every exception and report false instead.
 */
using CyroNor.JalvovikIO.Functions;
using ERP.Database;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Extensions;
using ERP.Domain.Utilities.MathExtensions;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace CyroNor.JalvovikIO.Requests.Qualities
{
    public class Helper
    {
        public static async Task<bool> Create(int id)
        {
            return await Helper.CreateMany(id);
        }
        public static async Task<bool> TryCreate(int id)
        {
            try
            {
                // Exceptions from both the database read and the HTTP calls reach this catch,
                // since Create adds no handling of its own.
                return await Helper.Create(id);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static async Task<bool> CreateMany(int id = 0)
        {
            List<JALVOVIKIO_GetQualitiesResult> body;
            try
            {
                body = await Helper._buildBody(id);
            }
            catch (Exception ex)
            {
                // A JalvovikIOExceptions keeps its inner list; any other error keeps only its
                // message.
                if (ex is JalvovikIOExceptions)
                {
                    throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions);
                }
                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }
            // An empty result skips the loop, so the method still returns true without contacting
            // the API.
            if (body.Any<JALVOVIKIO_GetQualitiesResult>())
            {
                foreach (List<JALVOVIKIO_GetQualitiesResult> chunk in body.ChunkBy<JALVOVIKIO_GetQualitiesResult>(500))
                {
                    RestRequest request = new RestRequest(RoutesManager.Qualities + RoutesManager.AddMany, Method.Post);
                    request.AddJsonBody(chunk);
                    // A default CancellationToken is passed, so callers have no way to cancel a
                    // post in progress.
                    RestResponse response = await JalvovikIOClient.Get().ExecuteAsync(request, default(CancellationToken));
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        // Any status other than 200 throws here, including other success codes
                        // such as 204 No Content.
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", string.Format("{0} - {1} - {2}", response.StatusCode, response.Content, response.StatusDescription));
                    }
                }
            }
            return true;
        }
        public static async Task<bool> TryCreateMany(int id = 0)
        {
            bool flag;
            try
            {
                flag = await Helper.CreateMany(id);
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// Deletes by remote solmelioId; a non-200 response throws.
        /// </summary>
        public static async Task<bool> Delete(int id)
        {
            // For example, Delete(5) calls "<Qualities route>/solmelioId/5".
            RestRequest request = new RestRequest(string.Format("{0}/solmelioId/{1}", RoutesManager.Qualities, id), Method.Delete);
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
                // Any exception, including a non-200 reply raised by Delete, becomes false.
                flag = await Helper.Delete(id);
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }
        private static async Task<List<JALVOVIKIO_GetQualitiesResult>> _buildBody(int id)
        {
            List<JALVOVIKIO_GetQualitiesResult> result;
            // A fresh context per call keeps the database work apart from the HTTP phase; it is
            // disposed as soon as the list is read.
            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;
                // A nonzero id, negative ones included, is passed to the query; only 0 is replaced
                // with null.
                result = !MathExtensions.IsNullOrZero(new int?(id)) ? await JalvovikIOFunctions.JALVOVIKIO_GetQualitiesAsync(dbContext, new int?(id)) : await JalvovikIOFunctions.JALVOVIKIO_GetQualitiesAsync(dbContext, null);
            }
            return result;
        }
    }
}
