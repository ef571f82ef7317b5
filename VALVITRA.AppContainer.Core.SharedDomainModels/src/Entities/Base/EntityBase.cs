/*
 * Generic base that gives entities an Id of the chosen type and an Enabled flag.
 */
namespace VALVITRA.AppContainer.Core.SharedDomainModels.Entities.Base
{
    public class EntityBase<IdType> : NotifyPropertyChanged, IEntityBase
    {
        public IdType Id { get; set; }

        public bool Enabled { get; set; }
    }
}
