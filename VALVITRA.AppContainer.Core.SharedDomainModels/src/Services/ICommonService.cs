/*
 * Asks for a report of a given type and format, built from a report data string, and returns a
 * string asynchronously.
 */
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Services
{
    public interface ICommonService
    {
        Task<string> GetReportAsync(ReportTypes type, ReportFormats format, string reportData);
    }
}
