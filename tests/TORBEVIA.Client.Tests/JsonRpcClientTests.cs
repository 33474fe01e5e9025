using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TORBEVIA.Client.Tests
{
    public class JsonRpcClientTests : IClassFixture<UpdateServerFixture>
    {
        private readonly UpdateServerFixture _server;

        public JsonRpcClientTests(UpdateServerFixture server)
        {
            _server = server;
            _server.AddPackage("RpcApp", "1.2.0");
        }

        /// <summary>
        /// The request object carries no id of its own.
        /// </summary>
        private static JObject GetVersion(string appId)
        {
            return new JObject { { "method", "AutoUpdate.GetVersion" }, { "params", new JObject { { "id", appId } } } };
        }

        [Fact]
        public void CallSingleReturnsTheResultOrThrowsTheServerError()
        {
            var client = new JsonRpcClient(_server.Url + "/json.rpc");
            Assert.Equal("1.2.0", (string)client.CallSingle("AutoUpdate.GetVersion", new Dictionary<string, object> { { "id", "RpcApp" } }));

            var exc = Assert.Throws<JsonRpcException>(() => client.CallSingle("AutoUpdate.GetVersion", new Dictionary<string, object> { { "id", "NoSuchApp" } }));
            // The server's error message becomes the exception's Message.
            Assert.Equal("No update package for app NoSuchApp.", exc.Message);
        }

        [Fact]
        public void BatchHandsEachCallItsOwnAnswer()
        {
            var client = new JsonRpcClient(_server.Url + "/json.rpc");
            JsonRpcResponse good = null, bad = null;
            var responses = 0;
            client.Response += (sender, e) => responses++;

            client.Call(GetVersion("RpcApp"), (sender, e) => good = e.Response)
                .Call(new JObject { { "method", "No.Such.Method" } }, (sender, e) => bad = e.Response)
                .Notify(GetVersion("RpcApp"))
                .Post();

            Assert.Equal("1.2.0", (string)good.Result);
            Assert.Equal(-32601, bad.Error.Code);
            Assert.Equal(2, responses);
        }

        [Fact]
        public void OneCallRaisesEveryRequestEvent()
        {
            var client = new JsonRpcClient(_server.Url + "/json.rpc") { ClientAppId = "Tests" };
            var events = new List<string>();
            client.InitializeRequest += (sender, e) => events.Add("init " + e.Request.UserAgent);
            client.RequestTrail += (sender, e) => events.Add("trail " + (string)JObject.Parse(e.Request)["method"]);
            client.RequestProgress += (sender, e) => events.Add("progress " + e.Method + " " + e.Status + " " + e.Complete);
            client.Response += (sender, e) => events.Add("response " + e.Response.Result);

            client.CallSingle("AutoUpdate.GetVersion", new Dictionary<string, object> { { "id", "RpcApp" } });

            // The order follows Send: the request is set up (UserAgent from ClientAppId), then
            // traced, then marked sent, and only then are the answer's progress and Response
            // raised.
            Assert.Equal(new[] { "init Tests", "trail AutoUpdate.GetVersion", "progress AutoUpdate.GetVersion Sent 0", "progress AutoUpdate.GetVersion Completed 100", "response 1.2.0" }, events);
        }
    }
}
