/*
 * Pushes score-type rows read from the ERP database to the remote service, and deletes them there
 * by id. In CreateMany, _buildBody opens a new database context and runs the score-types query,
 * passing the id or null. The rows are then split with ChunkBy(500), and each chunk is posted to
 * the score-types add-many route. Create is CreateMany with an id, and each Try method calls its
 * partner and turns any exception into false.
 */
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Extensions.ListExtensions;
using ERP.Domain.Utilities.MathExtensions;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyroNor.JalvovikIO.Functions;

namespace CyroNor.JalvovikIO.Requests.ScoreTypes
{
    public class Helper
    {

        /// <summary>
        /// Creating one record uses the same batch path and route as CreateMany; the id only
        /// narrows the query in _buildBody.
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

        /// <summary>
        /// Returns true when every chunk got 200 OK, or when the query yields no rows and nothing
        /// is sent. It never returns false; every failure is thrown.
        /// </summary>
        public static async Task<bool> CreateMany(int id = 0)
        {
            List<JALVOVIKIO_GetScoreTypesResult> data;

            try
            {
                data = await _buildBody(id);

            }
            catch (Exception e)
            {

                // Rewraps the exception so build failures always surface as JalvovikIOExceptions.
                if (e is JalvovikIOExceptions)
                    throw new JalvovikIOExceptions((e as JalvovikIOExceptions).Exceptions);

                // Only e.Message is passed on, so the original exception type and stack trace do
                // not reach the caller.
                throw new JalvovikIOExceptions("Error Building Body", e.Message);
            }

            if (data.Any())
            {


                var dataChunks = data.ChunkBy(500);

                // Chunks are sent one after another. The first response other than 200, including
                // other 2xx codes, throws, so earlier chunks stay posted and later ones are never
                // sent.
                foreach (var item in dataChunks)
                {
                    var request = new RestRequest(RoutesManager.ScoreTypes + RoutesManager.AddMany, Method.Post);
                    request.AddJsonBody(item);
                    var response = await JalvovikIOClient.Get().ExecuteAsync(request);
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                    }


                }

            }

            return true;
        }

        /// <summary>
        /// Every exception is swallowed, so a false result cannot tell a database error from an API
        /// error.
        /// </summary>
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
            // Records are addressed on the service by their ERP id under the solmelioId path.
            var request = new RestRequest($"{RoutesManager.ScoreTypes}/solmelioId/{id}", Method.Delete);

            var response = await JalvovikIOClient.Get().ExecuteAsync(request);

            // Only 200 OK counts as success, so the method either returns true or throws with the
            // status, body and description.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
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

        private static async Task<List<JALVOVIKIO_GetScoreTypesResult>> _buildBody(int id)
        {
            // The query is awaited inside the using block, so the context is disposed only after
            // the result list is ready.
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;

                // A zero id, such as CreateMany's default, is tested here; when IsNullOrZero
                // holds, the query gets null instead of the id.
                if (!MathExtensions.IsNullOrZero(id))
                {
                    return await CyroNor.JalvovikIO.Functions.JalvovikIOFunctions.JALVOVIKIO_GetScoreTypesAsync(dbContext, id);
                }
                else
                {
                    return await CyroNor.JalvovikIO.Functions.JalvovikIOFunctions.JALVOVIKIO_GetScoreTypesAsync(dbContext, null);
                }
            }
        }

    }
}
