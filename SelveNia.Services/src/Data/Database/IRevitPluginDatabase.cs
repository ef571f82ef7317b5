using System.Data.SqlServerCe;

namespace SelveNia.Services.Data.Database
{
    public interface IRevitPluginDatabase
    {
        /// <summary>
        /// ADO.NET connection to the target .sdf database.
        /// </summary>
        SqlCeConnection GetInstance { get; }
    }
}
