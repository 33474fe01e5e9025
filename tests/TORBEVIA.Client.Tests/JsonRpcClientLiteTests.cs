using System;
using Newtonsoft.Json.Linq;
using TORBEVIA.Client.UpdateDownloader;
using Xunit;

namespace TORBEVIA.Client.Tests
{
    public class JsonRpcClientLiteTests : IClassFixture<UpdateServerFixture>
    {
        private readonly UpdateServerFixture _server;

        public JsonRpcClientLiteTests(UpdateServerFixture server)
        {
            _server = server;
            // Each test makes a new instance of this class, so this runs again each time. That is
            // harmless, because creating an existing folder and rewriting app.txt both succeed.
            _server.AddPackage("LiteApp", "3.1.0");
        }

        [Fact]
        public void CallSingleReturnsTheResultOrTheErrorAnswer()
        {
            var client = new JsonRpcClientLite(_server.Url + "/json.rpc");
            Assert.Equal("3.1.0", (string)client.CallSingle("AutoUpdate.GetVersion", new JObject { { "id", "LiteApp" } }, true));

            var answer = client.CallSingle("AutoUpdate.GetVersion", new JObject { { "id", "NoSuchApp" } }, false);
            Assert.Equal(-32000, (int)answer["error"]["code"]);

            var exc = Assert.Throws<Exception>(() => client.CallSingle("AutoUpdate.GetVersion", new JObject { { "id", "NoSuchApp" } }, true));
            Assert.Equal("No update package for app NoSuchApp.", exc.Message);
        }
    }
}
