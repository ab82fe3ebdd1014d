/*
 * Syncs quote rows from the ERP database to a remote REST API and updates or deletes them there.
 * CreateMany reads the rows for a quote id, passing null for id 0, and posts them in groups from
 * ChunkBy(2500), a larger group than the 500 used by the other helpers here. Delete removes one
 * row by remote id, and Patch sends a quote id and a status id to the update-status route.
 * TryCreate, TryCreateMany and TryDelete return false on any exception, while TryPatch returns
 * null. Nothing is shared between calls besides the client from JalvovikIOClient.Get().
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

namespace CyroNor.JalvovikIO.Requests.QuoteRows
{
    public class Helper
    {
        /// <summary>
        /// The quote id travels through CreateMany's id parameter into _buildBody, where it becomes
        /// the query argument.
        /// </summary>
        public static async Task<bool> Create(int quoteId)
        {
            return await Helper.CreateMany(quoteId);
        }
        public static async Task<bool> TryCreate(int quoteId)
        {
            try
            {
                return await Helper.Create(quoteId);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static async Task<bool> CreateMany(int id = 0)
        {
            List<JALVOVIKIO_GetQuoteRowResult> body;
            try
            {
                body = await Helper._buildBody(id);
            }
            catch (Exception ex)
            {
                // Rebuilds a JalvovikIOExceptions from its Exceptions; any other error is wrapped
                // with only its message.
                if (ex is JalvovikIOExceptions)
                {
                    throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions);
                }
                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }
            if (body.Any<JALVOVIKIO_GetQuoteRowResult>())
            {
                // Up to 2500 rows share one request; a non-200 on any group throws and leaves
                // earlier groups already posted.
                foreach (List<JALVOVIKIO_GetQuoteRowResult> chunk in body.ChunkBy<JALVOVIKIO_GetQuoteRowResult>(2500))
                {
                    RestRequest request = new RestRequest(RoutesManager.QuoteRow + RoutesManager.AddMany, Method.Post);
                    request.AddJsonBody(chunk);
                    RestResponse response = await JalvovikIOClient.Get().ExecuteAsync(request, default(CancellationToken));
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", string.Format("{0} - {1} - {2}", response.StatusCode, response.Content, response.StatusDescription));
                    }
                }
            }
            return true;
        }
        public static async Task<bool> TryCreateMany(int quoteId = 0)
        {
            bool flag;
            try
            {
                // Any exception, from the read or from any post, becomes false.
                flag = await Helper.CreateMany(quoteId);
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// Deletes a single row by remote solmelioId, not by quote id.
        /// </summary>
        public static async Task<bool> Delete(int id)
        {
            RestRequest request = new RestRequest(string.Format("{0}/solmelioId/{1}", RoutesManager.QuoteRow, id), Method.Delete);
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
                flag = false;
            }
            return flag;
        }
        public static async Task<bool> Patch(int quoteId, int quoteStatusId)
        {
            // Status id comes before quote id in the path: Patch(10, 3) sends PATCH "<QuoteRow
            // route>/update-status/3/quote-id/10".
            RestRequest request = new RestRequest(string.Format("{0}/update-status/{1}/quote-id/{2}", RoutesManager.QuoteRow, quoteStatusId, quoteId), Method.Patch);
            // The reply is requested as bool, but only its status code is checked; the parsed
            // value is not used.
            RestResponse<bool> response = await JalvovikIOClient.Get().ExecuteAsync<bool>(request, default(CancellationToken));
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", string.Format("{0} - {1} - {2}", response.StatusCode, response.Content, response.StatusDescription));
            }
            // Patch returns true or throws, never false.
            return true;
        }
        /// <summary>
        /// Because Patch never returns false, the result is true on success and null on any
        /// exception.
        /// </summary>
        public static async Task<bool?> TryPatch(int quoteId, int quoteStatusId)
        {
            try
            {
                return await Helper.Patch(quoteId, quoteStatusId);
            }
            catch (Exception)
            {
            }
            return null;
        }
        private static async Task<List<JALVOVIKIO_GetQuoteRowResult>> _buildBody(int quoteId)
        {
            List<JALVOVIKIO_GetQuoteRowResult> result;
            // The context is disposed once the rows are loaded, before CreateMany makes any HTTP
            // call.
            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;
                // quoteId 0 sends null to the query; any other value, such as 12, is sent as is.
                result = !MathExtensions.IsNullOrZero(new int?(quoteId)) ? await JalvovikIOFunctions.JALVOVIKIO_GetQuoteRowsAsync(dbContext, new int?(quoteId)) : await JalvovikIOFunctions.JALVOVIKIO_GetQuoteRowsAsync(dbContext, null);
            }
            return result;
        }
    }
}
