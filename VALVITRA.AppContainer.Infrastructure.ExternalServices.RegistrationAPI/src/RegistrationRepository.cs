/*
 * Talks to a remote registration and update API whose JSON replies are wrapped in an ApiResponse
 * envelope. Each public endpoint method goes through GetJsonAsync or PostJsonAsync. Those build
 * the request in CreateRequest from the base URL and keys in settings, send it on one shared
 * HttpClient, reject non-200 replies that are not JSON, and deserialize the envelope.
 * CheckAndGetResponse then turns a reported error into an exception or returns Data. File
 * downloads skip the envelope and stream straight to disk through the DownloadFileAsync extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;
using Newtonsoft.Json;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Account;
using VALVITRA.AppContainer.Core.DomainModels.Entities.DataCaching;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;
using VALVITRA.AppContainer.Core.SharedDomainModels.Repositories;
using VALVITRA.AppContainer.Infrastructure.ExternalServices.RegistrationAPI.Helpers;
using VALVITRA.AppContainer.Infrastructure.ExternalServices.RegistrationAPI.Models;

namespace VALVITRA.AppContainer.Infrastructure.ExternalServices.RegistrationAPI
{
    public class RegistrationRepository : IRegistrationRepository
    {
        private readonly ILoggingRepository _loggingRepository;
        private readonly ISettingsRepository _settingsRepository;
        /// <summary>
        /// One client serves every API call and download of this instance, so the one-hour Timeout
        /// set in the constructor applies to all of them.
        /// </summary>
        private readonly HttpClient _client = new HttpClient();

        public RegistrationRepository(ILoggingRepository loggingRepository, ISettingsRepository settingsRepository)
        {
            this._client.Timeout = TimeSpan.FromHours(1);

            this._loggingRepository = loggingRepository;
            this._settingsRepository = settingsRepository;
        }

        public async Task<List<Firm>> GetFirms()
        {
            // This is the pattern every endpoint method follows: fetch the envelope, then unwrap
            // it. CallerMemberName passes the method's name on into error messages.
            var apiResponse = await GetJsonAsync<List<Firm>>("/api/firms");
            return CheckAndGetResponse<List<Firm>>(apiResponse);
        }

        public async Task<List<Role>> GetRoles()
        {
            var apiResponse = await GetJsonAsync<List<Role>>("/api/roles");
            return CheckAndGetResponse<List<Role>>(apiResponse);
        }

        public async Task<RegistrationData> RegisterOrLogIn(RegistrationInfo registerRequest)
        {
            var apiResponse = await PostJsonAsync<RegistrationData>("/api/register", registerRequest);
            return CheckAndGetResponse(apiResponse);
        }

        public async Task<SalesRep> GetSalesRep(SalesRepInfo repRequest)
        {
            var apiResponse = await PostJsonAsync<SalesRep>("/api/salesrep", repRequest);
            return CheckAndGetResponse(apiResponse);
        }

        public async Task<ProductVersion> CheckForProductUpdateAsync(ProductVersionInfo versionRequest)
        {
            var apiResponse = await PostJsonAsync<ProductVersion>("/api/productupdates", versionRequest);
            return CheckAndGetResponse(apiResponse);
        }

        public async Task<List<AssetInfo>> CheckForUpdateAsync(string applicationVersion, List<AssetInfoForUpdate> assetsInfoForUpdate)
        {
            // A null asset list leaves UpdateRequestItems null instead of empty, and each asset
            // carries only its name and date.
            var updatesRequest = new UpdatesRequest
            {
                ApplicationVersion = applicationVersion,
                UpdateRequestItems = assetsInfoForUpdate?.Select(r => new UpdateRequestItem
                {
                    AssetName = r.AssetName,
                    AssetDate = r.AssetDate
                }).ToList()
            };

            var apiResponse = await PostJsonAsync<List<AssetInfo>>("/api/checkforupdates", updatesRequest);
            return CheckAndGetResponse(apiResponse);
        }

        public async Task<List<AssetListItem>> GetAssetsAsync()
        {
            var apiResponse = await GetJsonAsync<List<AssetListItem>>("/api/getassets");
            return CheckAndGetResponse(apiResponse);
        }

        public async Task<string> GetReportAsync(ReportTypes type, ReportFormats format, string reportData)
        {
            // reportData travels as a string field, so any JSON already inside it is escaped again
            // within the request body.
            var apiResponse = await PostJsonAsync<string>("/api/report", new ReportRequest
            {
                Type = type,
                Format = format,
                SerializedContent = reportData
            });

            return CheckAndGetResponse(apiResponse);
        }

        public async Task<string> DownloadFileToDisk(string url, string location, IProgress<double?> progress, CancellationToken? cancelToken)
        {
            // Only the URL is logged, and the download request carries none of the key headers
            // that CreateRequest adds.
            _loggingRepository.LogDebug("Download request: GET " + url);
            if (progress == null)
            {
                return await _client.DownloadFileAsync(url, location, null, cancelToken);
            }
            else
            {
                // Only the percentage reaches the IProgress, so it reports null throughout when
                // the server sends no Content-Length.
                return await _client.DownloadFileAsync(url, location, (size, bytes, percent) => progress.Report(percent), cancelToken);
            }
        }

        private async Task<ApiResponse<T>> GetJsonAsync<T>(string endpoint, [CallerMemberName] string memberName = "")
        {
            var request = CreateRequest(HttpMethod.Get, endpoint);
            var response = await _client.SendAsync(request);
            EnsureSuccessStatusCodeOrJsonBody(response);
            return await DeserializeResponseBodyOrThrow<T>(response, memberName);
        }

        private async Task<ApiResponse<T>> PostJsonAsync<T>(string endpoint, object body, [CallerMemberName] string memberName = "")
        {
            var bodyContent = GetJsonStringContent(body);
            var request = CreateRequest(HttpMethod.Post, endpoint, bodyContent);
            var response = await _client.SendAsync(request);
            EnsureSuccessStatusCodeOrJsonBody(response);
            return await DeserializeResponseBodyOrThrow<T>(response, memberName);
        }

        private StringContent GetJsonStringContent(object obj)
        {
            var jsonString = JsonConvert.SerializeObject(obj);
            return new StringContent(jsonString, Encoding.UTF8, "application/json");
        }

        private HttpRequestMessage CreateRequest(HttpMethod method, string route, HttpContent content = null)
        {
            // The route is appended as is, so its leading slash is the only separator between the
            // base URL and the path.
            var uri = new Uri(_settingsRepository.ApiBaseUrl + route);

            // SecurityProtocol is process-wide, so setting it before each send applies TLS 1.2 to
            // later ServicePointManager connections anywhere in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            uri.ConfigureKeepAlive();

            var msg = new HttpRequestMessage
            {
                Method = method,
                RequestUri = uri,
            };

            msg.Headers.Add("X-API-Key", _settingsRepository.ApiKey);
            // The identifier is URL-encoded before it goes into the header, so a space becomes +
            // and non-ASCII characters become percent escapes.
            msg.Headers.Add("X-App-Identifier", WebUtility.UrlEncode(_settingsRepository.AppIdentifier));

            if (content != null)
            {
                msg.Content = content;
            }

            _loggingRepository.LogDebug(
                $"Ceiling Technix™ API request: {msg.Method} {msg.RequestUri}");

            return msg;
        }

        private async Task<ApiResponse<T>> DeserializeResponseBodyOrThrow<T>(HttpResponseMessage response, string memberName = "")
        {
            var body = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(body))
            {
                _loggingRepository.LogError($"Expected JSON body in web request {response.RequestMessage.RequestUri}, but body was null or empty.");
                // memberName is the public method that started the call, giving for example "No
                // body content received from GetFirms".
                throw new Exception("No body content received from " + memberName);
            }

            try
            {
                // A body of just null deserializes to a null envelope, which CheckAndGetResponse
                // rejects with "response is null".
                return JsonConvert.DeserializeObject<ApiResponse<T>>(body);
            }
            catch (Exception e)
            {
                _loggingRepository.LogError($"Error deserializing APIResponse from JSON of web request {response.RequestMessage.RequestUri}" +
                                            "\n RESPONSE BODY: ----------------------------------------------\n " + body + "\n -------------------------------------------------------------");
                _loggingRepository.LogError(e);
                // The raw body is logged before the rethrow so a malformed reply can be inspected,
                // and throw keeps the original exception and stack.
                throw;
            }
        }

        private void EnsureSuccessStatusCodeOrJsonBody(HttpResponseMessage res)
        {
            // Only 200 counts as success, so a 201 or 204 is logged as a failure too. A non-200
            // reply goes on only when its media type is application/json; for example, a 500 with
            // a JSON envelope reaches deserialization so that its Error text can surface.
            // MediaType excludes parameters, so a charset suffix still passes.
            if (res.StatusCode != HttpStatusCode.OK)
            {
                //If we received an unexpected status code, log it so that we can debug
                _loggingRepository.LogWarning($"Ceiling Technix™ API request failed with status code {(int)res.StatusCode} ({res.StatusCode}): {res.RequestMessage.Method} {res.RequestMessage.RequestUri}");
                var contentTypeHeader = res.Content.Headers.ContentType;
                if (contentTypeHeader is null || contentTypeHeader.MediaType.ToLower() != "application/json")
                {
                    //Without a JSON body no error would be relayed
                    //Throw an exception as we expect this application to always get a json response
                    throw new Exception("Could not communicate with Ceiling Technix™ API.");
                }
            }
        }

        /// <summary>
        /// Any non-blank Error fails the call, and so does Success false without one; otherwise
        /// Data is returned even if it is null.
        /// </summary>
        private T CheckAndGetResponse<T>(ApiResponse<T> response)
        {
            if (response == null)
                throw new Exception("response is null");

            // A whitespace-only Error counts as no error.
            if (!string.IsNullOrWhiteSpace(response.Error))
            {
                throw new Exception(response.Error);
            }

            // This line is reached with a blank Error. If Success is false it throws the default
            // message, except that a whitespace-only Error is non-null and becomes the exception
            // message itself.
            return response.GetDataOrThrow();
        }
    }
}
