/*
 * Delegating handler that turns a 504 Gateway Timeout response into HttpGatewayTimeoutException;
 * every other status is returned to the caller unchanged.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BeltaBex.Http
{
    public class HttpGatewayTimeoutHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var responseMessage = await base.SendAsync(request, cancellationToken);
            if (responseMessage.StatusCode == HttpStatusCode.GatewayTimeout)
            {
                // The response is kept on the exception, so callers can still inspect it.
                throw new HttpGatewayTimeoutException(responseMessage);
            }

            return responseMessage;
        }
    }
}
