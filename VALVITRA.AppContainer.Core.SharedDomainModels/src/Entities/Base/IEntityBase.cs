namespace VALVITRA.AppContainer.Core.SharedDomainModels.Entities.Base
{
    /// <summary>
    /// Marks the entities built on EntityBase.
    /// </summary>
    public interface IEntityBase
    {
        bool Enabled { get; set; }
    }
}
