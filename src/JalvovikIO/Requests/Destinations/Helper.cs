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

namespace CyroNor.JalvovikIO.Requests.Destinations
{
    /// <summary>
    /// Representa acciones de carga de Destinos
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Crea un Destino en la tabla Destinations mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> Create(int id)
        {
            // With id 0 this uploads all destinations rather than one, because zero means "all" in
            // CreateMany.
            return await CreateMany(id);
        }

        /// <summary>
        /// Intenta Crear un Destino en la tabla Destinations mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero Creo Exitosamente, Falso Ante la Excepción o Carga Fallida</returns>
        public static async Task<bool> TryCreate(int id)
        {
            // Swallows every exception and reports only false.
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
        /// Crea Destinos en la tabla Destinations mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> CreateMany(int id = 0)
        {
            List<JALVOVIKIO_GetDestinationsResult> body;
            try
            {
                // Query failures are rethrown as JalvovikIOExceptions with the message "Error
                // Building Body".
                body = await _buildBody(id);
            }
            catch (Exception ex)
            {
                // An existing JalvovikIOExceptions passes its Exceptions list through unchanged.
                if (ex is JalvovikIOExceptions) { throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions); }
                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }

            // An empty result skips the API entirely and returns true.
            if (body.Any())
            {
                // Batches hold at most 500 destinations; for example, 1500 rows give exactly three
                // full batches.
                foreach (List<JALVOVIKIO_GetDestinationsResult> subBody in body.ChunkBy(500))
                {
                    var request = new RestRequest(RoutesManager.Destinations + RoutesManager.AddMany, Method.Post)
                        .AddJsonBody(subBody);
                    var response = await JalvovikIOClient.Get().ExecuteAsync(request);

                    // Any status other than 200 aborts the run; batches already posted are not
                    // undone.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Intenta Crear Destinos en la tabla Destinations mediante la API de Jalvovik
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
        /// Elimina un Destino especifico en la tabla Destinations mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> Delete(int id)
        {
            // Deletion is addressed by the ERP id under the solmelioId segment.
            var request = new RestRequest($"{RoutesManager.Destinations}/solmelioId/{id}", Method.Delete);

            var response = await JalvovikIOClient.Get().ExecuteAsync(request);

            // Only a 200 reply counts as a successful delete.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }

            return true;
        }

        /// <summary>
        /// Intenta Eliminar un Destino especifico en la tabla Destinations mediante la API de Jalvovik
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
        private static async Task<List<JALVOVIKIO_GetDestinationsResult>> _buildBody(int id)
        {
            // The await inside the using block keeps the context open until the results are read.
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;

                // A null argument, used when id is zero, asks for all destinations.
                return ERP.Domain.Utilities.MathExtensions.MathExtensions.IsNullOrZero(id) ? await dbContext.JALVOVIKIO_GetDestinationsAsync(null) : await dbContext.JALVOVIKIO_GetDestinationsAsync(id);
            }
        }
    }
}
