/*
 * Product as listed by GetProducts, keyed by an int id of the same type as FeedbackInfo.ProductId,
 * with a name and nullable audit stamps.
 */
using System;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities.Base;
using VALVITRA.AppContainer.Core.SharedDomainModels.Enums;

namespace VALVITRA.AppContainer.Core.DomainModels.Entities.Feedback
{
    public class Product
    {
        public int ProductId { get; set; }
        public string Name { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreateDateTime { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime? UpdateDateTime { get; set; }
    }
}
