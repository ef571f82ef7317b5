/*
 * Follow-up option as listed by GetFollowUpTypes, keyed by a FollowUpTypes value, whose values
 * start at one, and carrying nullable audit stamps.
 */
using System;
using VALVITRA.AppContainer.Core.DomainModels.Common.Enums;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities.Base;

namespace VALVITRA.AppContainer.Core.DomainModels.Entities.Feedback
{
    public class FollowUpType
    {
        public FollowUpTypes FollowUpId { get; set; }
        public string Name { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreateDateTime { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime? UpdateDateTime { get; set; }
    }
}
