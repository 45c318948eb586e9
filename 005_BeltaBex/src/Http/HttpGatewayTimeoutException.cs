/*
 * Exception that carries the HTTP response which came back with a gateway timeout status.
 */
using System;
using System.Net.Http;
using System.Security.Permissions;

namespace BeltaBex.Http
{
    public class HttpGatewayTimeoutException : Exception
    {
        public HttpResponseMessage HttpResponseMessage { get; }

        public HttpGatewayTimeoutException(HttpResponseMessage httpResponseMessage)
        {
            HttpResponseMessage = httpResponseMessage;
        }
    }
}
