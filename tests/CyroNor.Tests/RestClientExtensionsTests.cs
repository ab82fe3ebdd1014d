using MongoDB.Bson;
using MongoDB.Driver;
using RestSharp;
using System.Net;
using Xunit;

namespace CyroNor.Tests
{
    public class RestClientExtensionsTests : IDisposable
    {
        /// <summary>
        /// Port 0 is passed, and the port actually in use is read back from Port to build the
        /// connection URL.
        /// </summary>
        private readonly Stubs.MongoStandIn _mongo = new Stubs.MongoStandIn(0);

        public void Dispose()
        {
            TestSettings.SetConnectionString("RestRequestLog", null);
            _mongo.Dispose();
        }

        private string _mongoUrl => "mongodb://127.0.0.1:" + _mongo.Port;

        private static Task _logRequest()
        {
            // Nothing is sent to this address; the request and response are built locally and only
            // logged.
            var client = new RestClient(new RestClientOptions("http://127.0.0.1:9/api"));
            var request = new RestRequest("orders", Method.Post);
            request.AddHeader("Authorization", "Bearer secret-token");
            request.AddJsonBody(new { Code = "A1", Quantity = 3 });
            // A hand-made 201 response with a small JSON body, so the log can be checked without
            // any HTTP call.
            var response = new RestResponse<object>(request) { StatusCode = HttpStatusCode.Created, Content = "{\"id\":7}" };

            return client.LogRequest(request, response);
        }

        private List<BsonDocument> _loggedRequests()
        {
            return new MongoClient(_mongoUrl).GetDatabase("Jalvovik_Data").GetCollection<BsonDocument>("RestRequests").Find(FilterDefinition<BsonDocument>.Empty).ToList();
        }

        [Fact]
        public async Task LogRequest_WritesTheRequestWithAMaskedAuthorizationAndTheResponse()
        {
            TestSettings.SetConnectionString("RestRequestLog", _mongoUrl);

            await _logRequest();

            BsonDocument log = Assert.Single(_loggedRequests());
            BsonDocument request = log["Request"].AsBsonDocument;
            Assert.Equal("orders", request["Resource"].AsString);
            Assert.Equal("Post", request["Method"].AsString);
            var parameters = request["Parameters"].AsBsonArray.Select(x => x.AsBsonDocument).ToDictionary(x => x["Name"].AsString, x => x["Value"].AsString);
            // The Authorization value is stored as "***" instead of the token, while the JSON body
            // appears among the parameters as its serialized text.
            Assert.Equal("***", parameters["Authorization"]);
            Assert.Contains("{\"Code\":\"A1\",\"Quantity\":3}", parameters.Values);
            Assert.Equal(201, log["Response"]["StatusCode"].ToInt32());
            Assert.Equal("{\"id\":7}", log["Response"]["Content"].AsString);
        }

        [Fact]
        public async Task LogRequest_WithoutRestRequestLog_WritesNothing()
        {
            TestSettings.SetConnectionString("RestRequestLog", null);

            await _logRequest();

            Assert.Empty(_loggedRequests());
        }
    }
}
