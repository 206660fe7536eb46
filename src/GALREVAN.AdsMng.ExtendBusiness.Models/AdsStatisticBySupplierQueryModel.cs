/*
 * Query-string filter for the supplier statistics: a non-nullable start date, with supplier and
 * end date optional.
 */
using System;

namespace GALREVAN.AdsMng.ExtendBusiness.Models
{
    public class AdsStatisticBySupplierQueryModel
    {
        public DateTime FromDate { get; set; }
        public Guid? AdsSupplierId { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
