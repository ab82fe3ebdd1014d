/*
 * Checks small request helpers. The public properties of an anonymous object must each become one
 * HTTP header, with the value turned into a string. Each module's CheckRequest must accept only
 * its own request names, except that the JalvovikIO one follows a config flag instead.
 */
using CyroNor.ApiSAP;
using RestSharp;
using Xunit;

namespace CyroNor.Tests
{
    public class ModuleHelpersTests
    {
        [Fact]
        public void AddJsonBodyAsHttpHeaders_AddsAHeaderPerPublicProperty()
        {
            var request = new RestRequest("Login", Method.Post);

            request.AddJsonBodyAsHttpHeaders(new { CompanyDB = "SBO_TEST", UserName = "manager", Language = 3 });

            Assert.All(request.Parameters, x => Assert.Equal(ParameterType.HttpHeader, x.Type));
            // The headers are expected in the order the properties are declared, and the integer 3
            // must arrive as the string "3".
            Assert.Equal(new[] { ("CompanyDB", "SBO_TEST"), ("UserName", "manager"), ("Language", "3") }, request.Parameters.Select(x => (x.Name, x.Value.ToString())));
        }

        [Fact]
        public void CheckRequest_Ellarix_AcceptsItsFourRequests()
        {
            Assert.All(new[] { "DispatchOrder", "Product", "Customers", "Suppliers" }, x => Assert.True(Ellarix.CyroNorivityHelper.CheckRequest(x)));
            Assert.False(Ellarix.CyroNorivityHelper.CheckRequest("Invoice"));
        }

        [Fact]
        public void CheckRequest_ApiSAP_AcceptsItsThreeRequestsWithTheirExactCase()
        {
            Assert.All(new[] { "DispatchOrder", "Invoice", "CustomerRisk" }, x => Assert.True(ApiSAP.CyroNorivityHelper.CheckRequest(x)));
            // The lower-case "invoice" is rejected, so the match on request names is
            // case-sensitive.
            Assert.False(ApiSAP.CyroNorivityHelper.CheckRequest("invoice"));
        }

        [Theory]
        [InlineData("true", true)]
        [InlineData("false", false)]
        public void CheckRequest_JalvovikIO_FollowsIsConnected(string isConnected, bool accepted)
        {
            // Writes the flag into the test host's config file and refreshes it before
            // CheckRequest reads it.
            TestSettings.SetAppSetting("CyroNor.JalvovikIO.IsConnected", isConnected);

            Assert.Equal(accepted, JalvovikIO.CyroNorivityHelper.CheckRequest("Customers"));
        }
    }
}
