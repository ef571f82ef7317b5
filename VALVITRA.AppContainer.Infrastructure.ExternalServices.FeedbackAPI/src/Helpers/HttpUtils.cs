/*
 * Builds and checks HTTP traffic for the feedback API. Each request gets an absolute URI made from
 * Settings.ApiBaseUrl plus the endpoint, and carries the API key and the URL-encoded app
 * identifier as headers. Request bodies are serialized to JSON with Json.NET. Response bodies are
 * read as text and deserialized into ApiResponse<T>.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Infrastructure.Common;
using VALVITRA.AppContainer.Infrastructure.ExternalServices.RegistrationAPI.Models;

namespace VALVITRA.AppContainer.Infrastructure.ExternalServices.FeedbackAPI.Helpers
{
    internal static class HttpUtils
    {
        public static StringContent GetJsonStringContent(object obj)
        {
            return new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
        }

        public static async Task<ApiResponse<T>> DeserializeResponseBodyOrThrow<T>(HttpResponseMessage response, string memberName = "")
        {
            string responseContent = await response.Content.ReadAsStringAsync();

            // ReadAsStringAsync yields an empty string rather than null for an empty body, and an
            // empty body deserializes to null, which EnsureAndUnwrapSuccessfulRequest then
            // reports as a failure.
            if (responseContent != null)
            {
                return JsonConvert.DeserializeObject<ApiResponse<T>>(responseContent);
            }

            // Reached only if ReadAsStringAsync returns null; memberName names the calling helper
            // in the message.
            throw new Exception("No body content received from " + memberName);
        }

        public static HttpRequestMessage CreateRequest(HttpMethod method, string endpoint, HttpContent content = null)
        {
            // The base URL and endpoint are joined by plain concatenation, so a base that ends in
            // "/" produces "//" before "api".
            HttpRequestMessage request = new HttpRequestMessage()
            {
                Method = method,
                RequestUri = new System.Uri(Settings.ApiBaseUrl + endpoint),
            };

            request.Headers.Add("X-API-Key", Settings.ApiKey);
            // For example, an identifier "My App" is sent as "My+App".
            request.Headers.Add("X-App-Identifier", WebUtility.UrlEncode(Settings.AppIdentifier));

            if (content != null)
            {
                request.Content = content;
            }

            return request;
        }

        /// <summary>
        /// Only status 200 passes without further checks. Any other status, such as 201 or 404,
        /// passes only when its Content-Type is application/json.
        /// </summary>
        public static void EnsureSuccessStatusCodeOrJsonBody(HttpResponseMessage res)
        {
            if (res.StatusCode != HttpStatusCode.OK)
            {
                var mediaType = res.Content.Headers.ContentType;
                // A missing Content-Type header throws. The media type is lower-cased first, so
                // "Application/JSON" is accepted.
                if (mediaType == null || mediaType.MediaType.ToLower() != "application/json")
                {
                    throw new System.Exception("Could not communication with Registration API.");
                }
            }
        }
    }
}
