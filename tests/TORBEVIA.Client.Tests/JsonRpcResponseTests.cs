/*
 * Checks how JsonRpcResponse reads an answer and writes it out. An error object, or a result
 * object that holds both code and error, counts as an error. A fractional id is rejected with
 * Exception. ToString and Serialize write the result as JSON, or the error's message.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TORBEVIA.Client.Tests
{
    public class JsonRpcResponseTests
    {
        [Fact]
        public void ErrorObjectAndCodeErrorResultBecomeAnError()
        {
            var response = new JsonRpcResponse(JObject.Parse("{'id':1,'error':{'code':5,'message':'Denied!','data':'Log in first'}}"));
            Assert.Equal(1, response.Id);
            Assert.Equal(5, response.Error.Code);
            // The expected text drops the message's "!" and appends the data after ". ".
            Assert.Equal("Denied. Log in first", response.ToString());

            // Because this result has both code and error, it is turned into an error, and Result
            // is null. The ambient field ends up in AmbientId.
            response = new JsonRpcResponse(JObject.Parse("{'id':'a','result':{'code':7,'error':'Locked'},'ambient':'amb-1'}"));
            Assert.True(response.IsError);
            Assert.Null(response.Result);
            Assert.Equal(7, response.Error.Code);
            Assert.Equal("Locked", response.Error.Message);
            Assert.Equal("amb-1", response.AmbientId);

            Assert.Throws<Exception>(() => new JsonRpcResponse(JObject.Parse("{'id':1.5,'result':1}")));
        }

        [Fact]
        public void ResultAndErrorAreWrittenOut()
        {
            // A result with code but no error stays an ordinary result.
            var response = new JsonRpcResponse(JObject.Parse("{'id':'a','result':{'code':7,'value':[1,2]}}"));
            Assert.False(response.IsError);
            Assert.Equal("{\"code\":7,\"value\":[1,2]}", response.ToString(indent: false));
            var writer = new StringWriter();
            response.Serialize(writer, false);
            Assert.Equal("{\"code\":7,\"value\":[1,2]}", writer.ToString());

            writer = new StringWriter();
            new JsonRpcResponse(JObject.Parse("{'id':'a','error':{'code':5,'message':'Denied'}}")).Serialize(writer, false);
            Assert.Equal("Denied", writer.ToString());
            // An answer with neither result nor error is written out as "null".
            Assert.Equal("null", new JsonRpcResponse(JObject.Parse("{'id':'a'}")).ToString());
        }
    }
}
