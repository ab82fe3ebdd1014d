/*
 * Sends quote-status rows from the ERP database to a remote REST API in batches and deletes single
 * entries there by remote id. CreateMany loads through _buildBody, wraps load errors in
 * JalvovikIOExceptions, and then posts each group from ChunkBy(500) to the QuoteStatus AddMany
 * route in turn. Create simply calls CreateMany with its id, and each Try method calls its partner
 * and maps any exception to false. The order of work is fixed: the database context is opened and
 * closed before the first request goes out.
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

namespace CyroNor.JalvovikIO.Requests.QuoteStatuses
{
    public class Helper
    {
        public static async Task<bool> Create(int id)
        {
            return await Helper.CreateMany(id);
        }
        /// <summary>
        /// Gives false for a read error, a rejected post or a network exception alike.
        /// </summary>
        public static async Task<bool> TryCreate(int id)
        {
            try
            {
                return await Helper.Create(id);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static async Task<bool> CreateMany(int id = 0)
        {
            List<JALVOVIKIO_GetQuoteStatusesResult> body;
            try
            {
                body = await Helper._buildBody(id);
            }
            catch (Exception ex)
            {
                // Keeps the inner exception list when the error is already a JalvovikIOExceptions;
                // otherwise only the message is kept.
                if (ex is JalvovikIOExceptions)
                {
                    throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions);
                }
                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }
            // No rows means no requests, and the method still reports true.
            if (body.Any<JALVOVIKIO_GetQuoteStatusesResult>())
            {
                foreach (List<JALVOVIKIO_GetQuoteStatusesResult> chunk in body.ChunkBy<JALVOVIKIO_GetQuoteStatusesResult>(500))
                {
                    RestRequest request = new RestRequest(RoutesManager.QuoteStatus + RoutesManager.AddMany, Method.Post);
                    request.AddJsonBody(chunk);
                    // Requests run one at a time, so a long list costs one round trip per group.
                    RestResponse response = await JalvovikIOClient.Get().ExecuteAsync(request, default(CancellationToken));
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        // Any non-200 status, such as 201 Created, stops the loop here and skips
                        // the groups after it.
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
            // Delete(8) sends DELETE to "<QuoteStatus route>/solmelioId/8"; the reply body is read
            // only for the error message.
            RestRequest request = new RestRequest(string.Format("{0}/solmelioId/{1}", RoutesManager.QuoteStatus, id), Method.Delete);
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
        private static async Task<List<JALVOVIKIO_GetQuoteStatusesResult>> _buildBody(int id)
        {
            List<JALVOVIKIO_GetQuoteStatusesResult> result;
            // The connection string is read from ConnectionStringsManager at call time, so a
            // change to the selected string affects the next load.
            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;
                // Only id 0 maps to null; id 4, for example, is passed as 4.
                result = !MathExtensions.IsNullOrZero(new int?(id)) ? await JalvovikIOFunctions.JALVOVIKIO_GetQuoteStatusesAsync(dbContext, new int?(id)) : await JalvovikIOFunctions.JALVOVIKIO_GetQuoteStatusesAsync(dbContext, null);
            }
            return result;
        }
    }
}
