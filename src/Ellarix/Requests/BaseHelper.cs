/*
 * Sends list requests to the service and turns each kind of failure into an exception. It also
 * defines the two exception types the import records, and the routes built from the configured
 * domain. GetEntities finds its path by reflection, using the request name as a RoutesManager
 * property name. It posts the body through a client from EllarixClient.Get and logs the exchange.
 * A reply is returned only after the status, data and message checks all pass.
 */
using CyroNor.Ellarix.Objects;
using ERP.Database;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace CyroNor.Ellarix.Requests
{
    public static class BaseHelper
    {
        public static async Task<Response?> GetEntities(CyroNorion cyroNorion, Body requestBody)
        {
            if (requestBody == null)
            {
                throw new Exception("Entity not found");
            }
            // RequestName must match a RoutesManager property name exactly. "Customers" resolves
            // to the domain plus "/cuentas"; a name with no matching property leaves GetProperty
            // null and throws here.
            var path = typeof(RoutesManager).GetProperty(cyroNorion.RequestName).GetValue(null).ToString();
            var request = new RestRequest(path, Method.Post);
            request.AddJsonBody(requestBody);
            var client = EllarixClient.Get();
            RestResponse<Response> response;
            try
            {
                // Failures in either sending or logging are rewrapped with the "Connection
                // Failed:" prefix.
                response = await client.ExecuteAsync<Objects.Response>(request);
                await client.LogRequest(request, response);
            }
            catch (Exception ex)
            {
                throw new Exception("Connection Failed:" + ex.Message);
            }

            // Only status 200 passes; any other code, including other 2xx codes, throws with the
            // raw content.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception($"Api Error {response.StatusCode} - {response.Content} {response.StatusDescription}");
            }

            if (response.Data == null)
            {
                throw new Exception($"Response Data Error {response.StatusCode}");
            }

            // A non-blank message in the body counts as an error even on status 200.
            if (!string.IsNullOrWhiteSpace(response.Data.message))
            {
                throw new Exception("Api Error " + response.Data.code + ": " + response.Data.message);
            }

            return response.Data;
        }
    }

    public class EllarixExceptions : Exception
    {
        private List<EllarixException> _exceptions;

        /// <summary>
        /// Created on first read, so this list is never null for callers that append to it.
        /// </summary>
        public List<EllarixException> Exceptions
        {
            get
            {
                if (_exceptions == null)
                {
                    _exceptions = new();
                }
                return _exceptions;
            }
        }

        public EllarixExceptions()
        {
        }

        public EllarixExceptions(List<EllarixException> exceptions)
        {
            Exceptions.AddRange(exceptions);
        }

        public EllarixExceptions(string title, string message)
        {
            Exceptions.Add(new EllarixException(title, message));
        }
    }

    public class EllarixException : Exception
    {
        public string Title { get; set; }
        public string SolmelioMessage { get; set; }

        /// <summary>
        /// The message goes into SolmelioMessage and is not passed to the base Exception. Callers
        /// such as the import read Title and SolmelioMessage instead of Message.
        /// </summary>
        public EllarixException(string title, string message)
        {
            Title = title;
            this.SolmelioMessage = message;
        }
    }

    /// <summary>
    /// Property names double as request names for the reflection lookup in GetEntities. Customers
    /// and Suppliers resolve to the same path.
    /// </summary>
    public class RoutesManager
    {
        public static string Domain { get { return EllarixManager.Domain; } }

        public static string Login { get { return Domain + "/authentication"; } }

        public static string DispatchOrder { get { return Domain + "/alta_remito"; } }

        public static string Product { get { return Domain + "/upsert_articulo"; } }

        public static string Customers { get { return Domain + "/cuentas"; } }

        public static string Suppliers { get { return Domain + "/cuentas"; } }
    }
}
