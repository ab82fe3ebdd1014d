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

namespace CyroNor.JalvovikIO.Requests.Deliveries
{
    /// <summary>
    /// Representa acciones de carga de Entregas
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Crea una Entrega en la tabla Deliveries mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> Create(int id)
        {
            // Create(0) sends all deliveries, since CreateMany reads zero as "every row".
            return await CreateMany(id);
        }

        /// <summary>
        /// Intenta Crear una Entrega en la tabla Deliveries mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero Creo Exitosamente, Falso Ante la Excepción o Carga Fallida</returns>
        public static async Task<bool> TryCreate(int id)
        {
            // Any exception is turned into false, without detail.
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
        /// Crea Entregas en la tabla Deliveries mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> CreateMany(int id = 0)
        {
            List<JALVOVIKIO_GetDeliveriesResult> body;
            try
            {
                // Database or procedure errors surface to the caller as JalvovikIOExceptions.
                body = await _buildBody(id);
            }
            catch (Exception ex)
            {
                // An inner JalvovikIOExceptions is rethrown with its Exceptions list kept.
                if (ex is JalvovikIOExceptions) { throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions); }
                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }

            // With no rows there is no request, and the result is still true.
            if (body.Any())
            {
                // Sends 500 rows per POST; for example, 501 deliveries become two requests of 500
                // and 1.
                foreach (List<JALVOVIKIO_GetDeliveriesResult> subBody in body.ChunkBy(500))
                {
                    var request = new RestRequest(RoutesManager.Deliveries + RoutesManager.AddMany, Method.Post)
                        .AddJsonBody(subBody);
                    var response = await JalvovikIOClient.Get().ExecuteAsync(request);

                    // A non-200 status throws, and earlier batches remain on the server.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Intenta Crear Entregas en la tabla Deliveries mediante la API de Jalvovik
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
        /// Elimina una Entrega especifica en la tabla Deliveries mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> Delete(int id)
        {
            // The delete route takes the ERP id after the solmelioId segment.
            var request = new RestRequest($"{RoutesManager.Deliveries}/solmelioId/{id}", Method.Delete);

            var response = await JalvovikIOClient.Get().ExecuteAsync(request);

            // Statuses other than 200, such as 204, are raised as errors.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }

            return true;
        }

        /// <summary>
        /// Intenta Eliminar una Entrega especifica en la tabla Deliveries mediante la API de Jalvovik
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
        private static async Task<List<JALVOVIKIO_GetDeliveriesResult>> _buildBody(int id)
        {
            // The context is disposed only after the awaited call has returned its rows.
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;

                // Zero is passed on as null, so the procedure returns every delivery.
                return ERP.Domain.Utilities.MathExtensions.MathExtensions.IsNullOrZero(id) ? await dbContext.JALVOVIKIO_GetDeliveriesAsync(null) : await dbContext.JALVOVIKIO_GetDeliveriesAsync(id);
            }
        }
    }
}
