/*
 * Plain record of a Guid Id, a version string, a last-checked timestamp and a success flag.
 */
using System;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Entities
{
    public class CachingInfo
    {
        public Guid Id { get; set; }

        public string Version { get; set; }
        
        public DateTime LastCheckedAt { get; set; }

        public bool Success { get; set; }
    }
}
