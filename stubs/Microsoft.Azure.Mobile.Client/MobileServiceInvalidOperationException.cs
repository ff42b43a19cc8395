// Stand-in for Azure Mobile Apps' MobileServiceInvalidOperationException: thrown when the backend
// answers with a status that is not a success; carries the request, the response and its body.
using System;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message, HttpRequestMessage request,
            HttpResponseMessage response, JToken value) : base(message)
        {
            Request = request;
            Response = response;
            Value = value;
        }

        public HttpRequestMessage Request { get; }

        public HttpResponseMessage Response { get; }

        /// <summary>The parsed body of the response (for 409 and 412, the server's copy of the row).</summary>
        public JToken Value { get; }
    }
}
