/*
 * Output formats passed to ICommonService.GetReportAsync: PDF or Excel.
 */
namespace VALVITRA.AppContainer.Core.SharedDomainModels.Entities
{
    public enum ReportFormats
    {
        PDF,
        Excel
    }
}
