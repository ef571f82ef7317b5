/*
 * Adds GET and POST helpers to HttpClient. Each builds its request with HttpUtils, rejects a
 * response that is neither 200 OK nor JSON, and deserializes the body into an ApiResponse
 * envelope. The caller's member name is filled in automatically and used in the error raised when
 * no body can be read.
 */
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Infrastructure.ExternalServices.RegistrationAPI.Models;

namespace VALVITRA.AppContainer.Infrastructure.ExternalServices.FeedbackAPI.Helpers
{
    internal static class HttpClientExtensions
    {
        internal static async Task<ApiResponse<T>> GetJsonAsync<T>(this HttpClient @this, string endpoint, [CallerMemberName] string memberName = "")
        {
            HttpRequestMessage req = HttpUtils.CreateRequest(HttpMethod.Get, endpoint);
            HttpResponseMessage response = await @this.SendAsync(req);

            // A non-200 response with a JSON body is let through, so the envelope's own Error can
            // be reported upstream.
            HttpUtils.EnsureSuccessStatusCodeOrJsonBody(response);

            return await HttpUtils.DeserializeResponseBodyOrThrow<T>(response, memberName);
        }

        internal static async Task<ApiResponse<T>> PostJsonAsync<T>(this HttpClient @this, string endpoint, object body, [CallerMemberName] string memberName = "")
        {
            // The body is serialized with Json.NET as UTF-8 JSON before the request is built.
            HttpContent content = HttpUtils.GetJsonStringContent(body);
            var req = HttpUtils.CreateRequest(HttpMethod.Post, endpoint, content);
            HttpResponseMessage response = await @this.SendAsync(req);

            HttpUtils.EnsureSuccessStatusCodeOrJsonBody(response);

            return await HttpUtils.DeserializeResponseBodyOrThrow<T>(response, memberName);
        }
    }
}
