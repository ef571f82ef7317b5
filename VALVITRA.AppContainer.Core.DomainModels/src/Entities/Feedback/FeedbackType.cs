/*
 * Feedback category as listed by GetFeedbackTypes, keyed by a FeedbackTypes value, whose audit
 * stamps are nullable, unlike those on FeedbackAttachment.
 */
using System;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities.Base;
using VALVITRA.AppContainer.Core.SharedDomainModels.Enums;

namespace VALVITRA.AppContainer.Core.DomainModels.Entities.Feedback
{
    public class FeedbackType
    {
        public FeedbackTypes FeedbackTypeId { get; set; }
        public string Name { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreateDateTime { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime? UpdateDateTime { get; set; }
    }
}
