/*
 * Data access for feedback: lookup lists of products, follow-up types, feedback types and allowed
 * extensions; an upload with progress and cancellation that returns an attachment record; deletion
 * by that record's id; and a submit whose result is an untyped object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Feedback;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;

namespace VALVITRA.AppContainer.Core.DomainModels.Repositories
{
    public interface IFeedbackRepository
    {
        Task<List<Product>> GetProducts();
        Task<List<FollowUpType>> GetFollowUpTypes();
        Task<List<FeedbackType>> GetFeedbackTypes();
        Task<object> SubmitFeedback(FeedbackInfo request);
        Task<FeedbackAttachment> UploadAttachment(string filePath, IProgress<double> progress, CancellationToken cancelToken);
        Task DeleteAttachment(int attachmentId);

        Task<List<string>> GetAcceptableFileExtensions();
    }
}
