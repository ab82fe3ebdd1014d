using CyroNor.JalvovikIO.Functions;
using ERP.Database;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Extensions;
using ERP.Domain.Utilities.MathExtensions;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace CyroNor.JalvovikIO.Requests.AddressBooks
{
    /// <summary>
    /// Static helper that reads address books from the ERP database and pushes or removes them in
    /// the remote service; every call goes through the shared client from JalvovikIOClient.Get().
    /// </summary>
    public class Helper
    {
        #region Public Methods
        /// <summary>
        /// Same as CreateMany with the given id, so an id of 0 sends every address book rather than
        /// one.
        /// </summary>
        public static async Task<bool> Create(int id)
        {
            return await Helper.CreateMany(id);
        }

        /// <summary>
        /// Tries to create a addressBook by its id
        /// </summary>
        /// <returns>
        /// <para>"True" if success;</para>
        /// <para>"False" if failed</para>
        /// </returns>
        public static async Task<bool> TryCreate(int id)
        {
            // Any failure, whether building the body, a non-OK status or a network error, is
            // reported only as false and the exception is dropped.
            try
            {
                return await Helper.Create(id);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates All addressBooks in the API if the id is 0 <para/> Creates a chosen addressBook in the API if you supplied the id
        /// </summary>
        public static async Task<bool> CreateMany(int id = 0)
        {
            List<JALVOVIKIO_GetAddressBooksResult> result;

            try
            {
                // Errors while reading the database are rewrapped as JalvovikIOExceptions, so
                // callers of CreateMany only need to catch that one type.
                result = await Helper._buildBody(id);
            }
            catch (Exception ex)
            {
                if (ex is JalvovikIOExceptions)
                    throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions);
                else
                    throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }

            // With no rows, no request is sent and the method still returns true.
            if (result.Any())
            {
                // Rows go up 500 per request, so 1,234 rows take three posts of 500, 500 and 234.
                // A failure in one batch throws, and earlier batches stay sent.
                foreach (List<JALVOVIKIO_GetAddressBooksResult> chunk in result.ChunkBy(500))
                {
                    var request = new RestRequest(RoutesManager.AddressBooks + RoutesManager.AddMany, Method.Post);
                    request.AddJsonBody(chunk);
                    var response = await JalvovikIOClient.Get().ExecuteAsync(request);

                    // Only 200 counts as success here; any other status, 201 or 204 included,
                    // throws with the response text.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error",
                            $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Tries Create All addressBooks in the API if the id is 0 <para/> Tries to Create a chosen addressBook in the API if you supplied the id
        /// </summary>
        /// <returns>
        /// <para>"True" if success;</para>
        /// <para>"False" if failed</para>
        /// </returns>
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
        
        /// <summary>
        /// Deletes the addressBook matching by id
        /// </summary>
        public static async Task<bool> Delete(int id)
        {
            // Removal is keyed by the ERP id placed in the path, not by any id the service
            // assigns.
            var request = new RestRequest(RoutesManager.AddressBooks + $"/solmelioId/{id}", Method.Delete);
            var response = await JalvovikIOClient.Get().ExecuteAsync(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error",
                    $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }
            return true;
        }

        /// <summary>
        /// Tries To delete the addressBook matching by id
        /// </summary>
        /// <returns>
        /// <para>"True" if success;</para>
        /// <para>"False" if failed</para>
        /// </returns>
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

        #region Private Methods
        private static async Task<List<JALVOVIKIO_GetAddressBooksResult>> _buildBody(int id)
        {
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;

                // An id of 0 means every address book; any other id limits the query to that one.
                if (!MathExtensions.IsNullOrZero(id))
                    return await dbContext.JALVOVIKIO_GetAddressBooksAsync(id);
                else
                    return await dbContext.JALVOVIKIO_GetAddressBooksAsync();
            }
        }
        #endregion
    }
}
