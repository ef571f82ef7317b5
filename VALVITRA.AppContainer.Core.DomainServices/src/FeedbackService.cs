/*
 * Passes feedback requests straight to the feedback repository: lists of products, follow-up
 * types, feedback types and allowed file extensions, feedback submission, and attachment upload
 * and deletion. No caching, validation or error handling is added, so repository exceptions reach
 * the caller. It also holds a FeedbackOptions value for callers to set and read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Feedback;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using VALVITRA.AppContainer.Core.DomainModels.Services;

namespace VALVITRA.AppContainer.Core.DomainServices
{
	public class FeedbackService : IFeedbackService
	{
		private readonly IFeedbackRepository _feedbackRepository;
		/// <summary>
		/// Null until Options is first set.
		/// </summary>
		private Core.SharedDomainModels.Entities.FeedbackOptions _options;
		public Core.SharedDomainModels.Entities.FeedbackOptions Options
		{
			get => _options;
			set
			{
				// Null assignments are ignored, so once options are set they cannot be cleared.
				if (value == null) { return; }

				_options = value;
			}
		}

		public FeedbackService(IFeedbackRepository feedbackRepository)
		{
			_feedbackRepository = feedbackRepository;
		}

		public async Task<List<Product>> GetProducts()
		{
			return await _feedbackRepository.GetProducts();
		}

		public async Task<List<FollowUpType>> GetFollowUpTypes()
		{
			return await _feedbackRepository.GetFollowUpTypes();
		}

		public async Task<List<FeedbackType>> GetFeedbackTypes()
		{
			return await _feedbackRepository.GetFeedbackTypes();
		}

		public async Task<List<string>> GetAcceptableFileExtensions()
		{
			return await _feedbackRepository.GetAcceptableFileExtensions();
		}

		public async Task<object> SubmitFeedback(FeedbackInfo request)
		{
			return await _feedbackRepository.SubmitFeedback(request);
		}

		public async Task<FeedbackAttachment> UploadAttachment(string filePath,
			IProgress<double> progress, CancellationToken cancelToken)
		{
			// Progress reports and cancellation go to the repository unchanged.
			return await _feedbackRepository.UploadAttachment(filePath, progress, cancelToken);
		}

		public async Task DeleteAttachment(int attachmentId)
		{
			await _feedbackRepository.DeleteAttachment(attachmentId);
		}
	}
}
