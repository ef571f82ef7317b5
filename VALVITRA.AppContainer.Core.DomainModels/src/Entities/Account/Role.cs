/*
 * Role entity keyed by an int, with only a name.
 */
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities.Base;

namespace VALVITRA.AppContainer.Core.DomainModels.Entities.Account
{
    public class Role : EntityBase<int>
    {
        public string Name { get; set; }
    }
}
