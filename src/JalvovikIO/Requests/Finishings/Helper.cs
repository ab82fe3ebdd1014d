using ERP.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using CyroNor.JalvovikIO.Functions;
using System.Threading.Tasks;
using RestSharp;
using System.Net;
using ERP.Domain.Extensions;
using ERP.Domain.DatabaseContextManager;

namespace CyroNor.JalvovikIO.Requests.Finishings
{
    /// <summary>
    /// Representa acciones de carga de Acabados
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Crea un Acabado en la tabla Finishings mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> Create(int id)
        {
            // Passing 0 here uploads every finishing, because CreateMany reads zero as "all rows".
            return await CreateMany(id);
        }

        /// <summary>
        /// Intenta Crear un Acabado en la tabla Finishings mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero Creo Exitosamente, Falso Ante la Excepción o Carga Fallida</returns>
        public static async Task<bool> TryCreate(int id)
        {
            // Any exception becomes false, so the cause of the failure is lost to the caller.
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
        /// Crea Acabados en la tabla Finishings mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> CreateMany(int id = 0)
        {
            List<JALVOVIKIO_GetFinishingsResult> body;
            try
            {
                // Database errors are turned into JalvovikIOExceptions, so callers have a single
                // exception type to handle.
                body = await _buildBody(id);
            }
            catch (Exception ex)
            {
                // An existing JalvovikIOExceptions is rebuilt from its own Exceptions list instead
                // of being labelled as a body-building error.
                if (ex is JalvovikIOExceptions) { throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions); }
                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }

            // When there are no rows, no call is made and the method returns true.
            if (body.Any())
            {
                // Each POST carries at most 500 finishings; for example, 1001 rows are sent as
                // 500, 500 and 1.
                foreach (List<JALVOVIKIO_GetFinishingsResult> subBody in body.ChunkBy(500))
                {
                    var request = new RestRequest(RoutesManager.Finishings + RoutesManager.AddMany, Method.Post)
                        .AddJsonBody(subBody);
                    var response = await JalvovikIOClient.Get().ExecuteAsync(request);

                    // Any status other than 200 stops the loop with an exception; batches sent
                    // before it are not rolled back.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Intenta Crear Acabados en la tabla Finishings mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero Creo Exitosamente, Falso Ante la Excepción o Carga Fallida</returns>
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

        /// <summary>
        /// Elimina un Acabado especifico en la tabla Finishings mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> Delete(int id)
        {
            // The delete route uses the ERP id after the solmelioId segment.
            var request = new RestRequest($"{RoutesManager.Finishings}/solmelioId/{id}", Method.Delete);

            var response = await JalvovikIOClient.Get().ExecuteAsync(request);

            // Any non-200 reply, even another 2xx code, is treated as a failure.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }

            return true;
        }

        /// <summary>
        /// Intenta Eliminar un Acabado especifico en la tabla Finishings mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero Elimino Exitosamente, Falso Ante la Excepción o Carga Fallida</returns>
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

        // PRIVATE
        private static async Task<List<JALVOVIKIO_GetFinishingsResult>> _buildBody(int id)
        {
            // Disposal waits until the awaited query has completed, because the await is inside
            // the using block.
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;

                // An id of zero becomes a null argument, which asks for all finishings.
                return ERP.Domain.Utilities.MathExtensions.MathExtensions.IsNullOrZero(id) ? await dbContext.JALVOVIKIO_GetFinishingsAsync(null) : await dbContext.JALVOVIKIO_GetFinishingsAsync(id);
            }
        }
    }
}
