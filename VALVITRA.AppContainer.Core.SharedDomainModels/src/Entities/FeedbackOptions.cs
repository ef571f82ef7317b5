/*
 * Carries feedback settings: an email, a user Id, an optional preset FeedbackTypes value, and two
 * callbacks, one parameterless and one taking a string and a string dictionary.
 */
using System;
using System.Collections.Generic;
using VALVITRA.AppContainer.Core.SharedDomainModels.Enums;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Entities
{
    public class FeedbackOptions
    {
        public string Email { get; set; }

        public Guid UserId { get; set; }

        public FeedbackTypes? PresetFeedbackType { get; set; }

        public Action OnChatWithUs { get; set; }

        public Action<string, Dictionary<string, string>> Analytics { get; set; }
    }
}
