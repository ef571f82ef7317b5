/*
 * Sends HTTP calls to the feedback API through one shared HttpClient and returns the Data of each
 * ApiResponse envelope. GET and POST calls go through HttpClientExtensions, while upload and
 * delete build their requests with HttpUtils and send them directly. Every response passes through
 * EnsureAndUnwrapSuccessfulRequest, which turns a missing or unsuccessful envelope into an
 * exception carrying the server's error text. Requests carry absolute URIs built from settings, so
 * the client needs no base address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Feedback;
using VALVITRA.AppContainer.Infrastructure.Common;
using VALVITRA.AppContainer.Infrastructure.ExternalServices.FeedbackAPI.Helpers;
using VALVITRA.AppContainer.Infrastructure.ExternalServices.RegistrationAPI.Models;

namespace VALVITRA.AppContainer.Infrastructure.ExternalServices.FeedbackAPI
{
    internal static class FeedbackAPIService
    {
        private static readonly object _lock = new object();
        private static HttpClient _client;
        private static HttpClient _internalInstance;

        /// <summary>
        /// Reads and writes of the lazily created client both take _lock.
        /// </summary>
        private static HttpClient InternalClientInstance
        {
            get { lock (_lock) { return _internalInstance; } }
            set { lock (_lock) { _internalInstance = value; } }
        }

        internal static async Task<object> SubmitFeedback(FeedbackInfo request)
        {
            return EnsureAndUnwrapSuccessfulRequest(await GetClient().PostJsonAsync<object>("/api/feedback", request));
        }

        internal static async Task<List<FeedbackType>> GetFeedbackTypes()
        {
            return EnsureAndUnwrapSuccessfulRequest(await GetClient().GetJsonAsync<List<FeedbackType>>("/api/feedbacktypes"));
        }

        internal static async Task<List<FollowUpType>> GetFollowUpTypes()
        {
            return EnsureAndUnwrapSuccessfulRequest(await GetClient().GetJsonAsync<List<FollowUpType>>("/api/followuptypes"));
        }

        internal static async Task<List<Product>> GetProducts()
        {
            return EnsureAndUnwrapSuccessfulRequest(await GetClient().GetJsonAsync<List<Product>>("/api/products"));
        }
        /// <summary>
        /// Sends the file as one multipart part, using the file name for both the part name and the
        /// file name. The progress argument must be non-null, because the handler calls Report on
        /// it for every percentage that ProgressableStreamContent raises.
        /// </summary>
        internal static async Task<FeedbackAttachment> UploadAttachment(string filePath, IProgress<double> progress, CancellationToken cancelToken)
        {
            var fileName = Path.GetFileName(filePath);

            // The file stream and the form content are disposed when this block ends, so the send
            // and the body read must both finish inside it.
            using (var fileStream = File.OpenRead(filePath))
            using (var formContent = new MultipartFormDataContent())
            {
                var progressableFileStream = new ProgressableStreamContent(fileStream);
                progressableFileStream.OnProgress += (double percentage) => progress.Report(percentage);

                formContent.Add(progressableFileStream, fileName, fileName);
                var req = HttpUtils.CreateRequest(HttpMethod.Post, "/api/feedbackattachments", formContent);
                var response = await GetClient().SendAsync(req, cancelToken);
                // No EnsureSuccessStatusCodeOrJsonBody check is made here, so the envelope's
                // Success flag alone decides the outcome.
                return EnsureAndUnwrapSuccessfulRequest(await HttpUtils.DeserializeResponseBodyOrThrow<FeedbackAttachment>(response));
            }
        }


        internal static async Task DeleteAttachment(int attachmentId)
        {
            var req = HttpUtils.CreateRequest(HttpMethod.Delete, $"/api/feedbackattachments/{attachmentId}");
            // The delete response must still be a JSON envelope; its Data is discarded and only
            // Success is checked.
            EnsureAndUnwrapSuccessfulRequest(await HttpUtils.DeserializeResponseBodyOrThrow<object>(await GetClient().SendAsync(req)));
        }

        /// <summary>
        /// For example, an envelope with Success false and Error "x" throws with message "x". A
        /// null envelope, or one with a null Error, throws the generic message instead.
        /// </summary>
        internal static T EnsureAndUnwrapSuccessfulRequest<T>(ApiResponse<T> response)
        {
            if (response == null || !response.Success)
            {
                throw new System.Exception(response?.Error ?? "Error communicating with Feedback API.");
            }

            return response.Data;
        }



        /// <summary>
        /// Uses _client when it is set. Otherwise it creates one HttpClient on first use and reuses
        /// it for every later call.
        /// </summary>
        private static HttpClient GetClient()
        {
            if (_client != null)
            {
                return _client;
            }

            if (InternalClientInstance == null)
            {
                InternalClientInstance = new HttpClient();
            }

            return InternalClientInstance;
        }

        internal static async Task<List<string>> GetAcceptableFileExtensions()
        {
            return EnsureAndUnwrapSuccessfulRequest(await GetClient().GetJsonAsync<List<string>>("/api/acceptablefileextensions"));
        }

    }
}
