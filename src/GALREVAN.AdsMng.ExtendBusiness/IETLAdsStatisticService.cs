/*
 * Contract of the statistics service behind the HTTP routes in Program.cs. It reads daily ad
 * counts per supplier, rebuilds the stored counts as a background job, and renders statistics, ad
 * lists and contract documents as Excel or Word files. Each file comes back in a MemoryStream.
 */
using GALREVAN.AdsMng.Business.Models;
using GALREVAN.AdsMng.ExtendBusiness.Models;
using GALREVAN.AdsMng.ExtendEntities;
using GALREVAN.FileManagementService.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.AdsMng.ExtendBusiness
{
    public interface IETLAdsStatisticService
    {
        /// <summary>
        /// Counts are taken from the ads themselves, one row per supplier and day, and the range
        /// covers the whole of ToDate's day, as the tests check.
        /// </summary>
        Task<IEnumerable<AdsContentStatisticBySupplier>> GetAllAdsStatisticBySupllier(Guid applicationId, AdsStatisticBySupplierQueryModel queryModel);
        /// <summary>
        /// Reads the stored count table and gives each supplier its top day in the range; in the
        /// tests a tie goes to the earlier day.
        /// </summary>
        Task<IEnumerable<AdsContentStatisticBySupplier>> GetAdsStatisticMaxBySupplier(Guid applicationId, AdsStatisticBySupplierQueryModel queryModel);
        /// <summary>
        /// The arguments are plain values rather than the query model, and the rebuild route
        /// enqueues this method as a Hangfire job; it replaces stored rows inside the range and
        /// keeps those outside it.
        /// </summary>
        Task InsertDataAdsStatistics(Guid applicationId, DateTime fromDate, Guid? adsSupplierId, DateTime? toDate);
        Task<MemoryStream> ExportExcelBySupplier(Guid applicationId, AdsStatisticBySupplierQueryModel queryString);
        Task<MemoryStream> ExportExcelByMaxSupplier(Guid applicationId, AdsStatisticBySupplierQueryModel queryString);
        Task<MemoryStream> ExportExcelFileAds(List<AdsContentStatisticBySupplier> ListAdsContent);
        Task<MemoryStream> ExportExcelAdsByTime(Guid applicationId, AdsContentQueryModel queryModel);
        Task<MemoryStream> ExportWordAdsContract(Guid applicationId, NodeQueryModel model);
        Task<MemoryStream> ExportWordAdsLiquidationContract(Guid applicationId, NodeQueryModel model);
        Task<MemoryStream> ExportTemplateAdsContract();
        Task<MemoryStream> ExportTemplateAdsLiquidationContract();
    }
}
