/*
 * Matches IFeedbackRepository method for method and adds a settable FeedbackOptions. Callers fetch
 * the lookups, upload attachments with progress and cancellation, delete them by id, and submit a
 * FeedbackInfo that lists the ids.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Feedback;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Core.DomainModels.Services
{
    public interface IFeedbackService
    {
        FeedbackOptions Options { get; set; }

        Task<List<Product>> GetProducts();

        Task<List<FollowUpType>> GetFollowUpTypes();

        Task<List<FeedbackType>> GetFeedbackTypes();

        Task<List<string>> GetAcceptableFileExtensions();

        Task<object> SubmitFeedback(FeedbackInfo request);

        Task<FeedbackAttachment> UploadAttachment(string filePath, IProgress<double> progress, CancellationToken cancelToken);

        Task DeleteAttachment(int attachmentId);
    }
}
