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

namespace CyroNor.JalvovikIO.Requests.Declarations
{
    /// <summary>
    /// Representa acciones de carga de Declaraciones
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Crea una Declaración en la tabla Declarations mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> Create(int id)
        {
            // Passing 0 uploads every declaration, because zero means "all rows" in CreateMany.
            return await CreateMany(id);
        }

        /// <summary>
        /// Intenta Crear una Declaración en la tabla Declarations mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero Creo Exitosamente, Falso Ante la Excepción o Carga Fallida</returns>
        public static async Task<bool> TryCreate(int id)
        {
            // Every exception is absorbed and reported only as false.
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
        /// Crea Declaraciones en la tabla Declarations mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> CreateMany(int id = 0)
        {
            List<JALVOVIKIO_GetDeclarationsResult> body;
            try
            {
                // Failures while reading the rows are rethrown as JalvovikIOExceptions.
                body = await _buildBody(id);
            }
            catch (Exception ex)
            {
                // An existing JalvovikIOExceptions is rebuilt from its own Exceptions list, so its
                // detail is kept.
                if (ex is JalvovikIOExceptions) { throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions); }
                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }

            // An empty list produces no API call and returns true.
            if (body.Any())
            {
                // Each POST holds at most 500 declarations; for example, 2300 rows go as four
                // batches of 500 and one of 300.
                foreach (List<JALVOVIKIO_GetDeclarationsResult> subBody in body.ChunkBy(500))
                {
                    var request = new RestRequest(RoutesManager.Declarations + RoutesManager.AddMany, Method.Post)
                        .AddJsonBody(subBody);
                    var response = await JalvovikIOClient.Get().ExecuteAsync(request);

                    // Any status other than 200 stops the upload; batches already accepted are not
                    // reverted.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Intenta Crear Declaraciones en la tabla Declarations mediante la API de Jalvovik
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
        /// Elimina una Declaración especifica en la tabla Declarations mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> Delete(int id)
        {
            // The record to delete is identified by the ERP id on the solmelioId route.
            var request = new RestRequest($"{RoutesManager.Declarations}/solmelioId/{id}", Method.Delete);

            var response = await JalvovikIOClient.Get().ExecuteAsync(request);

            // Only 200 is accepted; any other code throws with the response body included.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }

            return true;
        }

        /// <summary>
        /// Intenta Eliminar una Declaración especifica en la tabla Declarations mediante la API de Jalvovik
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
        private static async Task<List<JALVOVIKIO_GetDeclarationsResult>> _buildBody(int id)
        {
            // The using block keeps the context alive until the awaited procedure has finished.
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;

                // An id of zero becomes null, which asks the procedure for all declarations.
                return ERP.Domain.Utilities.MathExtensions.MathExtensions.IsNullOrZero(id) ? await dbContext.JALVOVIKIO_GetDeclarationsAsync(null) : await dbContext.JALVOVIKIO_GetDeclarationsAsync(id);
            }
        }
    }
}
