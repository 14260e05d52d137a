/*
 * Forwards an incoming ASP.NET Core request to a fixed base URL and streams the upstream response
 * back. ProxyRequest rebuilds the request with the same method, path, query and headers, and for
 * POST and PUT the body. It sends the request through the shared HttpClient, then copies status,
 * headers and body onto the outgoing response.
 */
namespace PmsAdvanceReport.Services
{
    internal class SpaProxy
    {
        private readonly string _spaBaseUrl;

        // Reuse a single HttpClient instance for better connection management
        private static readonly HttpClient _httpClient = new();

        public SpaProxy(string spaBaseUrl)
        {
            _spaBaseUrl = spaBaseUrl.TrimEnd('/');
        }

        public async Task ProxyRequest(HttpContext context)
        {
            var request = context.Request;
            var targetUrl = _spaBaseUrl + request.Path + request.QueryString;

            var httpRequest = new HttpRequestMessage(
                new HttpMethod(request.Method),
                targetUrl
            );

            // Forward body (POST / PUT)
            if (request.Body != null &&
                (request.Method == HttpMethod.Post.Method ||
                 request.Method == HttpMethod.Put.Method))
            {
                // The incoming body stream is passed on without buffering. Bodies of other
                // methods, such as PATCH, are not sent.
                httpRequest.Content = new StreamContent(request.Body);
            }

            // Forward headers, all but Host, which HttpClient sets from the target URL
            foreach (var header in request.Headers)
            {
                if (string.Equals(header.Key, "Host", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Headers the request object refuses, such as Content-Type, are retried as content
                // headers. They are dropped when the request has no content.
                if (!httpRequest.Headers.TryAddWithoutValidation(
                        header.Key,
                        header.Value.ToArray()))
                {
                    httpRequest.Content?.Headers
                        .TryAddWithoutValidation(header.Key, header.Value.ToArray());
                }
            }

            // ResponseHeadersRead returns once headers arrive, so the body can be streamed.
            // RequestAborted cancels the upstream call if the client disconnects.
            using var response = await _httpClient.SendAsync(
                httpRequest,
                HttpCompletionOption.ResponseHeadersRead,
                context.RequestAborted
            );

            // Copy status code
            context.Response.StatusCode = (int)response.StatusCode;

            // Copy headers
            foreach (var header in response.Headers)
            {
                context.Response.Headers[header.Key] = header.Value.ToArray();
            }

            foreach (var header in response.Content.Headers)
            {
                context.Response.Headers[header.Key] = header.Value.ToArray();
            }

            // The upstream Transfer-Encoding is removed so the server frames the streamed body
            // itself.
            context.Response.Headers.Remove("transfer-encoding");

            // Stream response body
            await response.Content.CopyToAsync(context.Response.Body);
        }
    }
}
