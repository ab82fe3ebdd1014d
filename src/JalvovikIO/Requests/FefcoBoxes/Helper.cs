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

namespace CyroNor.JalvovikIO.Requests.FefcoBoxes
{
    /// <summary>
    /// Representa acciones de carga de Cajas FEFCO
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Crea una Caja en la tabla FefcoBoxes mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> Create(int id)
        {
            // Create(0) is not one box: zero makes CreateMany send every FEFCO box.
            return await CreateMany(id);
        }

        /// <summary>
        /// Intenta Crear una Caja en la tabla FefcoBoxes mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero Creo Exitosamente, Falso Ante la Excepción o Carga Fallida</returns>
        public static async Task<bool> TryCreate(int id)
        {
            // All exceptions map to false, so the caller never sees the status code or the
            // message.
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
        /// Crea Cajas en la tabla FefcoBoxes mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> CreateMany(int id = 0)
        {
            List<JALVOVIKIO_GetFefcoBoxesResult> body;
            try
            {
                // Errors from the query are wrapped in JalvovikIOExceptions so the caller catches
                // a single type.
                body = await _buildBody(id);
            }
            catch (Exception ex)
            {
                // A JalvovikIOExceptions keeps its collected Exceptions list when it is rethrown.
                if (ex is JalvovikIOExceptions) { throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions); }
                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }

            // No rows means no HTTP call, and the method still returns true.
            if (body.Any())
            {
                // Uploads go in chunks of 500; for example, 750 boxes become two requests of 500
                // and 250.
                foreach (List<JALVOVIKIO_GetFefcoBoxesResult> subBody in body.ChunkBy(500))
                {
                    var request = new RestRequest(RoutesManager.FefcoBoxes + RoutesManager.AddMany, Method.Post)
                        .AddJsonBody(subBody);
                    var response = await JalvovikIOClient.Get().ExecuteAsync(request);

                    // Only 200 passes. A failure partway through leaves the earlier chunks already
                    // stored remotely.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Intenta Crear Cajas en la tabla FefcoBoxes mediante la API de Jalvovik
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
        /// Elimina una Caja especifica en la tabla FefcoBoxes mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> Delete(int id)
        {
            // The remote record is found by the ERP id through the solmelioId route.
            var request = new RestRequest($"{RoutesManager.FefcoBoxes}/solmelioId/{id}", Method.Delete);

            var response = await JalvovikIOClient.Get().ExecuteAsync(request);

            // Any status other than 200 throws with the status, the response body and the
            // description.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }

            return true;
        }

        /// <summary>
        /// Intenta Eliminar una Caja especifica en la tabla FefcoBoxes mediante la API de Jalvovik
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
        private static async Task<List<JALVOVIKIO_GetFefcoBoxesResult>> _buildBody(int id)
        {
            // The context lives until the awaited procedure call has completed.
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;

                // Zero is sent as null, which makes the procedure return every box.
                return ERP.Domain.Utilities.MathExtensions.MathExtensions.IsNullOrZero(id) ? await dbContext.JALVOVIKIO_GetFefcoBoxesAsync(null) : await dbContext.JALVOVIKIO_GetFefcoBoxesAsync(id);
            }
        }
    }
}
