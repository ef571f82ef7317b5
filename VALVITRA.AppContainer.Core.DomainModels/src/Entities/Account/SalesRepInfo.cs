/*
 * Lookup request passed to GetSalesRep, in which every field, the user id included, is a string.
 */
namespace VALVITRA.AppContainer.Core.DomainModels.Entities.Account
{
    public class SalesRepInfo
    {
        public string FirmName { get; set; }
        public string FirmPostalCode { get; set; }
        public string UserId { get; set; }
        public string ProductName { get; set; }
    }
}
