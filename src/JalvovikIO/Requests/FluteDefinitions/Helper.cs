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

namespace CyroNor.JalvovikIO.Requests.FluteDefinitions
{
    /// <summary>
    /// Representa acciones de carga de Flautas
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Crea una Flauta en la tabla FluteDefinitions mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> Create(int id)
        {
            // An id of 0 is not a single record: CreateMany treats zero as "load every row", so
            // Create(0) sends the whole table.
            return await CreateMany(id);
        }

        /// <summary>
        /// Intenta Crear una Flauta en la tabla FluteDefinitions mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero Creo Exitosamente, Falso Ante la Excepción o Carga Fallida</returns>
        public static async Task<bool> TryCreate(int id)
        {
            // Every exception is swallowed here, including body-building and API errors, so the
            // caller sees only false and gets no reason.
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
        /// Crea Flautas en la tabla FluteDefinitions mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> CreateMany(int id = 0)
        {
            List<JALVOVIKIO_GetFluteDefinitionsResult> body;
            try
            {
                // A failure while reading the database is rethrown as JalvovikIOExceptions, so
                // callers of CreateMany only have to handle one exception type.
                body = await _buildBody(id);
            }
            catch (Exception ex)
            {
                // An exception that is already a JalvovikIOExceptions keeps its inner Exceptions
                // list rather than being wrapped under "Error Building Body".
                if (ex is JalvovikIOExceptions) { throw new JalvovikIOExceptions((ex as JalvovikIOExceptions).Exceptions); }
                throw new JalvovikIOExceptions("Error Building Body", ex.Message);
            }

            // An empty result sends no request and still returns true, so "nothing to send" cannot
            // be told apart from a successful upload.
            if (body.Any())
            {
                // Rows go out in groups of at most 500; for example, 1200 rows become three POSTs
                // of 500, 500 and 200, in order.
                foreach (List<JALVOVIKIO_GetFluteDefinitionsResult> subBody in body.ChunkBy(500))
                {
                    var request = new RestRequest(RoutesManager.FluteDefinitions + RoutesManager.AddMany, Method.Post)
                        .AddJsonBody(subBody);
                    // Batches are awaited one after another, so a later batch is sent only after
                    // the earlier one has answered.
                    var response = await JalvovikIOClient.Get().ExecuteAsync(request);

                    // Only 200 counts as success; any other status, 201 or 204 included, throws,
                    // and batches already accepted stay on the server.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
                    }
                }
            }

            // Reaching this line means every batch returned 200, or there was nothing to send.
            return true;
        }

        /// <summary>
        /// Intenta Crear Flautas en la tabla FluteDefinitions mediante la API de Jalvovik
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
        /// Elimina una Flauta especifica en la tabla FluteDefinitions mediante la API de Jalvovik
        /// </summary>
        /// <returns>Retorna Verdadero o Falso ante el exito de la carga</returns>
        public static async Task<bool> Delete(int id)
        {
            // The record is addressed by its ERP id under the solmelioId path segment, not by an id
            // assigned by the remote service.
            var request = new RestRequest($"{RoutesManager.FluteDefinitions}/solmelioId/{id}", Method.Delete);

            var response = await JalvovikIOClient.Get().ExecuteAsync(request);

            // Same rule as the upload: any status other than 200 is raised as an API error
            // carrying the status, body and description.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            }

            return true;
        }

        /// <summary>
        /// Intenta Eliminar una Flauta especifica en la tabla FluteDefinitions mediante la API de Jalvovik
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
        private static async Task<List<JALVOVIKIO_GetFluteDefinitionsResult>> _buildBody(int id)
        {
            // The await runs inside the using block, so the context is disposed only after the
            // procedure result has been fully read.
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;

                // Zero is mapped to a null parameter so the procedure returns all rows; any other
                // value asks for that single id.
                return ERP.Domain.Utilities.MathExtensions.MathExtensions.IsNullOrZero(id) ? await dbContext.JALVOVIKIO_GetFluteDefinitionsAsync(null) : await dbContext.JALVOVIKIO_GetFluteDefinitionsAsync(id);
            }
        }
    }
}
