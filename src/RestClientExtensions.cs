/*
 * Writes a record of a RestSharp request and its response to MongoDB when a "RestRequestLog"
 * connection string is configured, and does nothing otherwise. The request part keeps the
 * resource, the method, the built URI and each parameter, with Authorization values masked and the
 * others serialised to JSON. The response part keeps the status, content, headers, URI and error
 * message.
 */
using System.Configuration;
using MongoDB.Driver;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using RestSharp;

namespace CyroNor
{
    public static class RestClientExtensions
    {
        public class RestRequestLog
        {
            public DateTime TimeStamp { get; set; }
            public Object Request { get; set; }
            public Object Response { get; set; }
        }

        /// <summary>
        /// Logging never fails the caller: every exception is swallowed. The returned task is
        /// already complete because the insert runs synchronously.
        /// </summary>
        public static Task LogRequest<T>(this RestClient client, RestRequest request, RestResponse<T> response)
        {
            try
            {
                if (ConfigurationManager.ConnectionStrings["RestRequestLog"] != null)
                {
                    // The parameter projection is a deferred Select, so it is enumerated only when
                    // the driver serialises the document.
                    var requestObj = new
                    {
                        Resource = request.Resource,
                        Parameters = request.Parameters.Select(parameter => new
                        {
                            Name = parameter.Name,
                            Value = _isSensitive(parameter.Name) ? "***" : _getJson(parameter.Value),
                            Type = parameter.Type.ToString(),
                        }),
                        Method = request.Method.ToString(),
                        UriBuilder = client.BuildUri(request)
                    };

                    var responseObj = new
                    {
                        StatusCode = response.StatusCode,
                        Content = response.Content,
                        Headers = response.Headers,
                        ResponseUri = response.ResponseUri,
                        ErrorMessage = response.ErrorMessage
                    };

                    // A new MongoClient is built on every call. Entries go to database
                    // "Jalvovik_Data", collection "RestRequests".
                    var mongoClient = new MongoClient(ConfigurationManager.ConnectionStrings["RestRequestLog"].ConnectionString);

                    var database = mongoClient.GetDatabase("Jalvovik_Data");

                    var collection = database.GetCollection<RestRequestLog>("RestRequests");

                    // TimeStamp is local time taken from DateTime.Now.
                    collection.InsertOne(new RestRequestLog
                        { TimeStamp = DateTime.Now, Request = requestObj, Response = responseObj });
                }
            }
            catch (Exception){}

            return Task.CompletedTask;
        }

        private static bool _isSensitive(string name)
        {
            // The comparison ignores case, so "authorization" is masked too. No other parameter
            // name is masked.
            return string.Equals(name, "Authorization", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A serialisation error of any kind falls back to the value's ToString.
        /// </summary>
        private static string _getJson(object body)
        {
            try
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(body);
            }
            catch (FormatException)
            {
                return body?.ToString();
            }
            catch (Exception)
            {
                return body?.ToString();
            }
        }
    }
}
