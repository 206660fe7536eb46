/*
 * One stored count row: how many ads one supplier published on one day for one application.
 */
using System;

namespace GALREVAN.AdsMng.ExtendEntities
{
    public class AdsContentStatisticBySupplier
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid AdsSupplierId { get; set; }
        public string AdsSupplierName { get; set; }
        public DateTime PublishStartDate { get; set; }
        public int NumberOfAds { get; set; }
    }
}
