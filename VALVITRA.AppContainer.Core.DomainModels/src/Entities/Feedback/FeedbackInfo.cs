/*
 * Request passed to SubmitFeedback, in which the product, the feedback type and the follow-up are
 * given as int ids rather than enum values, and attachments are referred to only by their ids.
 */
using System;
using System.Collections.Generic;

namespace VALVITRA.AppContainer.Core.DomainModels.Entities.Feedback
{
    public class FeedbackInfo
    {
        public string Description { get; set; }
        public Guid UserGuid { get; set; }
        public int ProductId { get; set; }
        public string ProductVersion { get; set; }
        public int FeedbackTypeId { get; set; }
        public int FollowUpTypeId { get; set; }
        public string FollowUpEmail { get; set; }
        public string FollowUpPhone { get; set; }
        public List<int> AttachmentIds { get; set; }
    }
}
