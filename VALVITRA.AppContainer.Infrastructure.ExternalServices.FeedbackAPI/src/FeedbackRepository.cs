/*
 * Exposes the feedback API to the domain layer through IFeedbackRepository, passing every call on
 * without adding logic. Feedback types, follow-up types and products come from
 * FeedbackAPICacheManager, so they are fetched once per process. Submission and acceptable
 * extensions also go through the cache manager but reach the API on every call. Attachment upload
 * and delete call FeedbackAPIService directly. The class holds no state.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Feedback;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;

namespace VALVITRA.AppContainer.Infrastructure.ExternalServices.FeedbackAPI
{
    public class FeedbackRepository : IFeedbackRepository
    {
        public async Task DeleteAttachment(int attachmentId)
        {
            await FeedbackAPIService.DeleteAttachment(attachmentId);
        }

        public async Task<List<string>> GetAcceptableFileExtensions()
        {
            return await FeedbackAPICacheManager.GetAcceptableFileExtensions();
        }

        public async Task<List<FeedbackType>> GetFeedbackTypes()
        {
            return await FeedbackAPICacheManager.GetOrFetchFeedbackTypes();
        }

        public async Task<List<FollowUpType>> GetFollowUpTypes()
        {
            return await FeedbackAPICacheManager.GetOrFetchFollowUpTypes();
        }

        public async Task<List<Product>> GetProducts()
        {
            return await FeedbackAPICacheManager.GetOrFetchProducts();
        }

        public async Task<object> SubmitFeedback(FeedbackInfo request)
        {
            return await FeedbackAPICacheManager.SubmitFeedback(request);
        }

        /// <summary>
        /// Progress arrives as percentages raised by the upload stream. The cancel token is handed
        /// only to the send, not to reading the response body.
        /// </summary>
        public async Task<FeedbackAttachment> UploadAttachment(string filePath, System.IProgress<double> progress, CancellationToken cancelToken)
        {
            return await FeedbackAPIService.UploadAttachment(filePath, progress, cancelToken);
        }
    }
}
