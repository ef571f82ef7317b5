/*
 * Log entry holding a date, a raw and a display message text, and an optional operation tag.
 */
using System;
using VALVITRA.AppContainer.Core.SharedDomainModels.Enums;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Entities
{
    public class LogInfo
    {
        public DateTime Date { get; set; }

        public string Message { get; set; }

        public string DisplayMessage { get; set; }

        /// <summary>
        /// Nullable, so an entry can exist without any DataCachingOperationTypes tag.
        /// </summary>
        public DataCachingOperationTypes? OperationType { get; set; }
    }
}
