/*
 * Attachment record returned by UploadAttachment, whose int id is what DeleteAttachment takes and
 * what AttachmentIds lists, while FeedbackId may be null.
 */
using System;

namespace VALVITRA.AppContainer.Core.DomainModels.Entities.Feedback
{
    public class FeedbackAttachment
    {
        public int FeedbackAttachmentId { get; set; }
        public int? FeedbackId { get; set; }
        public string FileName { get; set; }
        public string FileURL { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreateDateTime { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime UpdateDateTime { get; set; }
    }
}
