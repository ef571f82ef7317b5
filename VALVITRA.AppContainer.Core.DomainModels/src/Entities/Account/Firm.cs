/*
 * Firm record keyed by a Guid, with its name, size and type all held as text.
 */
using System;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities.Base;

namespace VALVITRA.AppContainer.Core.DomainModels.Entities.Account
{
    public class Firm : EntityBase<Guid>
    {
        public string Name { get; set; }
        public string Size { get; set; }
        public string Type { get; set; }
    }
}
