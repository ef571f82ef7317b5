/*
 * Report kinds for ICommonService.GetReportAsync; only one value is defined.
 */
namespace VALVITRA.AppContainer.Core.SharedDomainModels.Entities
{
    public enum ReportTypes
    {
        FBBudgetaryPricing
    }
}
