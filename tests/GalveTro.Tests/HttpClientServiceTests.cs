using System.Collections.Generic;
using System.Threading.Tasks;
using GalveTro.Core;
using GalveTro.Core.Models;
using GalveTro.Core.Services;
using Xunit;

namespace GalveTro.Tests
{
    public class HttpClientServiceTests : ServerTest
    {
        [Fact]
        public async Task SendsQueriesBodiesAndHeadersToTheServer()
        {
            var client = new HttpClientService();

            // The lowercase code still finds FF1001, because the server compares order codes
            // ignoring case.
            var order = await client.GetAsync<Fulfilment>(new Dictionary<string, string> { { "code", "ff1001" } }, ApiUrl, "getfulfilment", Bearer("acme-api-token"));
            Assert.True(order.IsSuccess);
            Assert.Equal(500, order.Data.QuoteId);

            // The returned APIUrl is built from the request's own host, so it equals ApiUrl.
            var registration = await client.PostRequestAsync<Device, Registration>(new Device { CustomerCode = "ACME", DeviceUniqueId = "device-1" }, null, Constants.APIAuthUrl, "register",
                new Dictionary<string, string> { { "Authorization", Constants.APIAuthToken } });
            Assert.True(registration.IsSuccess);
            Assert.Equal(ApiUrl, registration.Data.APIUrl);
            Assert.True(Server.Devices.ContainsKey("ACME/device-1"));

            // A wrong bearer token gives a failed result whose Message carries the 401 status.
            var refused = await client.GetAsync<Personnel>(null, ApiUrl, "getstaff", Bearer("wrong-token"));
            Assert.False(refused.IsSuccess);
            Assert.Contains("401", refused.Message);
        }
    }
}
