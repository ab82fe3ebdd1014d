/*
 * Reads Conai codification rows from the ERP database and pushes them to a remote REST API, or
 * deletes one record there by id. CreateMany calls _buildBody for the rows, and that helper owns a
 * short-lived database context. The rows are then posted chunk by chunk to the ConaiCodifications
 * AddMany route through the shared client. Create forwards to CreateMany, and each Try method
 * catches every exception and returns false instead.
 */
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

namespace CyroNor.JalvovikIO.Requests.ConaiCodifications {

    public class Helper {

        //C
        public static async Task<bool> Create(int id) {
            return await CreateMany(id);
        }
        /// <summary>
        /// Returns false on any failure; callers that need the reason should call Create directly.
        /// </summary>
        public static async Task<bool> TryCreate(int id) {
            try {
                return await Create(id);
            } catch (Exception) {
                return false;
            }
        }

        //C
        public static async Task<bool> CreateMany(int id = 0) {
            List<JALVOVIKIO_GetConaiCodificationsResult> body;
            try {
                body = await _buildBody(id);
            } catch (Exception e) {
                if (e is JalvovikIOExceptions) {
                    throw new JalvovikIOExceptions((e as JalvovikIOExceptions).Exceptions);
                }
                throw new JalvovikIOExceptions("Error Building Body", e.Message);
            }
            // An empty list skips all requests and the method still reports true.
            if (body.Any()) {
                // Chunks are posted one after another. A failure stops the loop, but chunks
                // already accepted are not rolled back.
                foreach (var bodyChunk in body.ChunkBy(500)) {
                    RestRequest restRequest = new(RoutesManager.ConaiCodifications + RoutesManager.AddMany, Method.Post).AddJsonBody(bodyChunk);
                    RestResponse executeResult = await JalvovikIOClient.Get().ExecuteAsync(restRequest);
                    // Anything but exactly 200 OK throws, and the message carries status, content
                    // and description.
                    if (executeResult.StatusCode != HttpStatusCode.OK) {
                        throw new JalvovikIOExceptions(executeResult.StatusCode, "Api Error", $"{executeResult.StatusCode} - {executeResult.Content} - {executeResult.StatusDescription}");
                    }
                }
            }
            return true;
        }

        //C
        public static async Task<bool> TryCreateMany(int id = 0) {
            try {
                return await CreateMany(id);
            } catch (Exception) {
                return false;
            }
        }


        //D
        public static async Task<bool> Delete(int id) {
            // Builds the path from the route plus the raw id; a non-200 reply throws below.
            RestRequest restRequest = new(RoutesManager.ConaiCodifications + $"/solmelioId/{id}", Method.Delete);
            var executeResult = await JalvovikIOClient.Get().ExecuteAsync(restRequest);
            if (executeResult.StatusCode != HttpStatusCode.OK) {
                throw new JalvovikIOExceptions(executeResult.StatusCode, "Api Error", $"{executeResult.StatusCode} - {executeResult.Content} - {executeResult.StatusDescription}");
            }
            return true;
        }

        //D
        public static async Task<bool> TryDelete(int id) {
            try {
                return await Delete(id);
            } catch (Exception) {
                return false;
            }
        }


        //HELPERS
        private static async Task<List<JALVOVIKIO_GetConaiCodificationsResult>> _buildBody(int id) {
            // Lazy loading is not set here, so the context keeps its configured default. The await
            // inside the using block completes the query before disposal.
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString)) {
                // A nonzero id, as judged by IsNullOrZero, filters the query; otherwise the
                // overload without an id runs.
                if (!((int?)id).IsNullOrZero()) {
                    return await JalvovikIOFunctions.JALVOVIKIO_GetConaiCodificationsAsync(dbContext, id);
                }
                return await JalvovikIOFunctions.JALVOVIKIO_GetConaiCodificationsAsync(dbContext);
            }
        }
    }
}
