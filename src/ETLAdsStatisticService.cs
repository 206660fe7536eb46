/*
 * Builds per-supplier ad statistics and turns ad, statistic and contract data into Excel and Word
 * files. Statistic rows come from two stored procedures run through Dapper on the Entity Framework
 * Core context's own connection. InsertDataAdsStatistics replaces the stored statistic rows for a
 * date window with the procedure's fresh output. Each export copies a template from the web root
 * to a temporary file with a unique name, fills it through a handler, and returns it as a
 * MemoryStream. The temporary copy is deleted whether the export succeeds or fails. Contract
 * exports fill mail-merge fields from node metadata, using small helpers that flatten
 * representative JSON, strip tags and format amounts.
 */
using GALREVAN.AdsMng.Business;
using GALREVAN.AdsMng.Business.Models;
using GALREVAN.AdsMng.ExtendBusiness.Models;
using GALREVAN.AdsMng.ExtendDb;
using GALREVAN.AdsMng.ExtendEntities;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Models;
using Dapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Entities.Metadata.Extensions;
using GALREVAN.Framework.Hangfire;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace GALREVAN.AdsMng.ExtendBusiness
{
    /// <summary>
    /// Query, export and helper methods are mostly virtual or protected virtual, so a subclass can
    /// swap the data source of a statistic without touching the export code.
    /// </summary>
    public class ETLAdsStatisticService : IETLAdsStatisticService
    {
        /// <summary>
        /// Serves two roles: tracked entity changes in InsertDataAdsStatistics, and the raw
        /// connection handed to Dapper for the stored procedure calls.
        /// </summary>
        private readonly AdsMngExtendDbContext _dbContext;
        /// <summary>
        /// Only WebRootPath is read; every template and temporary file path is built under it.
        /// </summary>
        private readonly IWebHostEnvironment _environment;
        private readonly IAdsContentRepository _adsContentRepository;
        private readonly INodeService _nodeService;

        public ETLAdsStatisticService(AdsMngExtendDbContext dbContext, IWebHostEnvironment environment, IAdsContentRepository adsContentRepository, INodeService nodeService)
        {
            this._dbContext = dbContext;
            this._environment = environment;
            _adsContentRepository = adsContentRepository;
            _nodeService = nodeService;
        }
        #region get all ads statistcs
        /// <summary>
        /// Passes all four filters of the query model straight to the per-supplier procedure and
        /// returns its rows without any extra filtering or sorting.
        /// </summary>
        public virtual async Task<IEnumerable<AdsContentStatisticBySupplier>> GetAllAdsStatisticBySupllier(Guid applicationId, AdsStatisticBySupplierQueryModel queryModel)
        {
            return await SelectDataAdsStatistics(applicationId, queryModel.FromDate, queryModel.AdsSupplierId, queryModel.ToDate);
        }
        /// <summary>
        /// Sends no supplier id to the procedure, so any AdsSupplierId set on the query model has
        /// no effect on this result.
        /// </summary>
        public virtual async Task<IEnumerable<AdsContentStatisticBySupplier>> GetAdsStatisticMaxBySupplier(Guid applicationId, AdsStatisticBySupplierQueryModel queryModel)
        {
            return await SelectDataAdsStatisticMaxBySupplier(applicationId, queryModel.FromDate, queryModel.ToDate);
        }
        #endregion get all ads statistcs

        #region Insert Ads Statistcs
        /// <summary>
        /// Recomputes the statistic rows for a window and replaces the stored ones. Fresh rows are
        /// read first, the matching stored rows are marked for removal, the new rows are added, and
        /// one save writes it all. A null toDate leaves the window open at the top, and a null
        /// supplier covers all suppliers.
        /// </summary>
        [DisableMultipleQueuedItemsFilter]
        public virtual async Task InsertDataAdsStatistics(Guid applicationId, DateTime fromDate, Guid? adsSupplierId, DateTime? toDate)
        {
            // Uses the same arguments that drive the delete filter below. A re-run over the same
            // window therefore replaces rows instead of piling up copies, as long as the procedure
            // keeps to that same window.
            var applicationDBs = await SelectDataAdsStatistics(applicationId, fromDate, adsSupplierId, toDate);

            // Both date bounds are inclusive (>= fromDate here, <= toDate below). A row whose
            // PublishStartDate falls exactly on either bound is deleted and may be written again.
            var adsContents = _dbContext.AdsContentStatisticBySuppliers.Where(x => x.ApplicationId == applicationId && x.PublishStartDate >= fromDate);
            // Optional filters are added only when present, so the delete set matches the null
            // handling of the parameters sent to the procedure.
            if (adsSupplierId.HasValue)
            {
                adsContents = adsContents.Where(x => x.AdsSupplierId == adsSupplierId.Value);
            }
            if(toDate.HasValue)
            {
                adsContents = adsContents.Where(x => x.PublishStartDate <= toDate.Value);
            }
            // Xóa dữ liệu cũ
            _dbContext.AdsContentStatisticBySuppliers.RemoveRange(adsContents);

            // Thêm mới dữ liệu
            _dbContext.AdsContentStatisticBySuppliers.AddRange(applicationDBs);

            // Until this call, removals and inserts are only tracked changes. EF Core writes them
            // in one SaveChangesAsync, which by default runs as a single transaction, so a failure
            // leaves the old rows in place.
            await _dbContext.SaveChangesAsync();
        }
        #endregion Insert Ads Statistcs

        #region function
        /// <summary>
        ///  function get all statistics order by publist start date
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="fromDate"></param>
        /// <param name="adsSupplierId"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        protected virtual async Task<IEnumerable<AdsContentStatisticBySupplier>> SelectDataAdsStatistics(Guid applicationId, DateTime fromDate, Guid? adsSupplierId, DateTime? toDate)
        {
            // The connection belongs to the DbContext and is not disposed here. If it is closed,
            // Dapper opens it for the query and closes it again afterwards.
            var dbConnection = _dbContext.Database.GetDbConnection();
            var storedProcedureName = "AdsStatisticBySupplier";
            // Dapper turns each property of this anonymous object into a procedure parameter of
            // the same name, so renaming a property breaks the call. A null AdsSupplierId or
            // ToDate is sent as a database NULL.
            var parameters = new
            {
                ApplicationId = applicationId,
                FromDate = fromDate,
                AdsSupplierId = adsSupplierId,
                ToDate = toDate
            };
            // Result columns are mapped onto AdsContentStatisticBySupplier properties by name.
            // Columns without a matching property are ignored, and properties without a matching
            // column keep their default values.
            return await dbConnection.QueryAsync<AdsContentStatisticBySupplier>(storedProcedureName, parameters, commandType: CommandType.StoredProcedure);
        }
        /// <summary>
        /// Same pattern as SelectDataAdsStatistics, but against the other procedure and with no
        /// supplier parameter.
        /// </summary>
        protected virtual async Task<IEnumerable<AdsContentStatisticBySupplier>> SelectDataAdsStatisticMaxBySupplier(Guid applicationId, DateTime fromDate, DateTime? toDate)
        {
            var dbConnection = _dbContext.Database.GetDbConnection();
            var storedProcedureName = "AdsStatisticMaxBySupplier";
            var parameters = new
            {
                ApplicationId = applicationId,
                FromDate = fromDate,
                ToDate = toDate
            };
            return await dbConnection.QueryAsync<AdsContentStatisticBySupplier>(storedProcedureName, parameters, commandType: CommandType.StoredProcedure);
        }
        #endregion function

        #region Export Excel
        /// <summary>
        /// hien thi trach nhiem yem
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public async Task<MemoryStream> ExportExcelBySupplier(Guid applicationId, AdsStatisticBySupplierQueryModel queryString)
        {
            var applicationDBs = await GetAllAdsStatisticBySupllier(applicationId, queryString);
            // The result is materialized to a List because the sheet builder indexes rows by
            // position and reads Count.
            var listApplicationDBs = applicationDBs.ToList();
            return await ExportExcelFileAds(listApplicationDBs);
        }
        public async Task<MemoryStream> ExportExcelByMaxSupplier(Guid applicationId, AdsStatisticBySupplierQueryModel queryString)
        {
            var applicationDBs = await GetAdsStatisticMaxBySupplier(applicationId, queryString);
            var listApplicationDBs = applicationDBs.ToList();
            return await ExportExcelFileAds(listApplicationDBs);
        }
        /// <summary>
        /// Shared by both supplier exports, so they produce the same four-column layout from one
        /// template. Any failure, including a missing template, reaches the caller as an
        /// ArgumentException that wraps the original exception.
        /// </summary>
        public async Task<MemoryStream> ExportExcelFileAds(List<AdsContentStatisticBySupplier> ListAdsContent)
        {
            var webRootPath = _environment.WebRootPath;
            var excelFolderPath = "ExcelTemplate";
            var filePath = Path.Combine(webRootPath, excelFolderPath, "TemplateStatisticAds.xlsx");
            // Each export gets its own temporary file name, so concurrent exports of the same
            // template never share a path.
            var virtualFilePath = Path.Combine(webRootPath, excelFolderPath, $"Virtual_TemplateStatisticAds_{Guid.NewGuid()}.xlsx");
            //mapping data sheet
            ExcelFileHandler handler = null;
            try
            {
                // This copy does not allow overwriting, so an existing file at the target path
                // would throw. The Guid in the name makes such a clash practically impossible.
                File.Copy(filePath, virtualFilePath);
                handler = new ExcelFileHandler(virtualFilePath, FileMode.Open);
                handler.DefaultConfigureExcel();
                var workSheet = handler.GetWorksheet(0);
                BuidWorkSheet(handler, workSheet, ListAdsContent);
                // All workbook work runs synchronously. Task.FromResult only wraps the finished
                // stream so it can be awaited.
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Keeps the original message and passes the exception as inner, so callers see
                // ArgumentException for every kind of failure here.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // The handler is disposed before the file is deleted, because deleting a file that
                // is still held open can fail. File.Delete raises no error when the copy never
                // happened.
                handler?.Dispose();
                File.Delete(virtualFilePath);
            }
        }
        /// <summary>
        /// Writes one row per statistic, leaving the template's first row untouched for its header.
        /// </summary>
        private void BuidWorkSheet(ExcelFileHandler handler, Syncfusion.XlsIO.IWorksheet workSheet, List<AdsContentStatisticBySupplier> ListAdsContent)
        {
            // For a null or empty list, the template copy comes back unchanged, with no rows added
            // and no autofit applied.
            if (ListAdsContent != null && ListAdsContent.Count > 0)
            {
                // The three styles are created once and shared by every row, so the number of
                // styles does not grow with the row count.
                var firstCellTextStyle = handler.CreateStyleTableRowLeft();
                var firstCellNumberStyle = handler.CreateStyleTableRowCenter();
                var lastCellNumberStyle = handler.CreateStyleTableRowRight();
                for (var i = 0; i < ListAdsContent.Count; i++)
                {
                    // Data starts on row 2 and column A holds a 1-based serial number. For i = 0,
                    // the row is 2 and A2 gets 1; for i = 4, the row is 6 and A6 gets 5.
                    var rowNumber = i + 2;
                    workSheet.Range[$"A{rowNumber}"].Number = i + 1;
                    workSheet.Range[$"A{rowNumber}"].CellStyle = firstCellNumberStyle;

                    workSheet.Range[$"B{rowNumber}"].Text = ListAdsContent[i].AdsSupplierName;
                    workSheet.Range[$"B{rowNumber}"].CellStyle = firstCellTextStyle;

                    // The date is written as text, not as an Excel date value. In a .NET custom
                    // format string, the slash stands for the current culture's date separator, so
                    // the exact characters depend on the thread culture.
                    workSheet.Range[$"C{rowNumber}"].Text = ListAdsContent[i].PublishStartDate.ToString("dd/MM/yyyy");
                    workSheet.Range[$"C{rowNumber}"].CellStyle = firstCellNumberStyle;

                    workSheet.Range[$"D{rowNumber}"].Number = ListAdsContent[i].NumberOfAds;
                    workSheet.Range[$"D{rowNumber}"].CellStyle = lastCellNumberStyle;
                }
                // Runs once after all rows are written, so heights fit the inserted text rather
                // than the template's defaults.
                workSheet.Range.AutofitRows();
            }
        }
        /// <summary>
        /// hien thi quang cao trung tin
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        public async Task<MemoryStream> ExportExcelAdsByTime(Guid applicationId, AdsContentQueryModel queryModel)
        {
            // Exports ads listed by the content repository into a six-column sheet. It uses the
            // same temporary-copy, wrap and delete steps as the supplier export, but a different
            // template.
            var applicationDBs = await _adsContentRepository.GetAllAsync(applicationId, queryModel);
            // Only the Content collection of the repository result is exported.
            var listApplicationDBs = applicationDBs.Content.ToList();
            var webRootPath = _environment.WebRootPath;
            var excelFolderPath = "ExcelTemplate";
            var filePath = Path.Combine(webRootPath, excelFolderPath, "TemplateReportAdsByTime.xlsx");
            var virtualFilePath = Path.Combine(webRootPath, excelFolderPath, $"Virtual_TemplateReportAdsByTime_{Guid.NewGuid()}.xlsx");
            //mapping data sheet
            ExcelFileHandler handler = null;
            try
            {
                File.Copy(filePath, virtualFilePath);
                handler = new ExcelFileHandler(virtualFilePath, FileMode.Open);
                handler.DefaultConfigureExcel();
                var workSheet = handler.GetWorksheet(0);
                #region mapping column for worksheet1
                if (listApplicationDBs != null && listApplicationDBs.Count > 0)
                {
                    var firstCellTextStyle = handler.CreateStyleTableRowLeft();
                    var firstCellNumberStyle = handler.CreateStyleTableRowCenter();
                    var lastCellNumberStyle = handler.CreateStyleTableRowRight();
                    for (var i = 0; i < listApplicationDBs.Count; i++)
                    {
                        var rowNumber = i + 2;
                        workSheet.Range[$"A{rowNumber}"].Number = i + 1;
                        workSheet.Range[$"A{rowNumber}"].CellStyle = firstCellNumberStyle;

                        workSheet.Range[$"B{rowNumber}"].Text = listApplicationDBs[i].Name;
                        workSheet.Range[$"B{rowNumber}"].CellStyle = firstCellTextStyle;

                        workSheet.Range[$"C{rowNumber}"].Text = listApplicationDBs[i].AdsSupplierName;
                        workSheet.Range[$"C{rowNumber}"].CellStyle = firstCellTextStyle;

                        workSheet.Range[$"D{rowNumber}"].Text = listApplicationDBs[i].RelatedObj.ObjectName;
                        workSheet.Range[$"D{rowNumber}"].CellStyle = firstCellTextStyle;

                        workSheet.Range[$"E{rowNumber}"].Text = listApplicationDBs[i].AdsTypeName;
                        workSheet.Range[$"E{rowNumber}"].CellStyle = firstCellNumberStyle;

                        // A missing PublishStartDate leaves the cell empty instead of writing a
                        // placeholder date.
                        workSheet.Range[$"F{rowNumber}"].Text = listApplicationDBs[i].PublishStartDate.HasValue ? listApplicationDBs[i].PublishStartDate?.ToString("dd/MM/yyyy") : string.Empty;
                        workSheet.Range[$"F{rowNumber}"].CellStyle = lastCellNumberStyle;
                    }
                    workSheet.Range.AutofitRows();
                }
                #endregion mapping column for worksheet1

                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Same wrapping as the supplier export: the message is kept and the cause becomes
                // the inner exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(virtualFilePath);
            }
        }
        #endregion Export Excel

        #region Export Word
        /// <summary>
        /// Exports contract documents for the nodes returned by the node service. Every node is
        /// merged into one copy of the contract template, and the filled document is returned as a
        /// stream.
        /// </summary>
        public async Task<MemoryStream> ExportWordAdsContract(Guid applicationId, NodeQueryModel model)
        {
            var applicationDBs = await _nodeService.GetAllAsync(applicationId, model);
            var listApplicationDBs = applicationDBs.Content.ToList();
            var webRootPath = _environment.WebRootPath;
            var docxFolderPath = "DocxTemplate";
            var filePath = Path.Combine(webRootPath, docxFolderPath, "TemplateContract.docx");
            var virtualFilePath = Path.Combine(webRootPath, docxFolderPath, $"Virtual_TemplateContract_{Guid.NewGuid()}.docx");

            WordFileHandler handler = null;
            try
            {
                // Copy the file to the virtual path
                File.Copy(filePath, virtualFilePath, true);
                // Open the word document
                handler = new WordFileHandler(virtualFilePath, FileMode.Open);
                // Map data to the word document
                MapDataToSheetWord(handler, listApplicationDBs);
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Unlike the Excel exports, the message here is fixed, so the real cause can only
                // be read from InnerException.
                throw new ArgumentException("An error occurred while processing the Word document.", ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(virtualFilePath);
            }
        }
        /// <summary>
        /// Mail-merges contract fields from node metadata into the document. Default Word
        /// configuration is applied once, before any node is merged.
        /// </summary>
        private void MapDataToSheetWord(WordFileHandler handler, List<GALREVAN.FileManagementService.Entities.NodeEntity> data)
        {
            //config style with document
            handler.DefaultConfigureWord();
            var document = handler.GetDocument();
            // With no nodes, the configured template is returned with its merge fields untouched.
            if (data != null && data.Count > 0)
            {
                // Every node runs a merge on the same document object, and no per-node copy of the
                // template is made.
                foreach (var item in data)
                {
                    // Names and values are matched by position. Both arrays hold 19 entries, and
                    // inserting or removing one on only one side shifts every later field.
                    var fieldNames = new string[] {
                        "AdUnitsOfA", "RepresentativeOfA1a", "RepresentativeOfA2a",  "AddressOfA", "NumberPhoneOfA", "TaxIdOfA",
                        "AdUnitsOfB", "RepresentativeOfB1a", "RepresentativeOfB1b", "RepresentativeOfB2a", "RepresentativeOfB2b", "AddressOfB", "NumberPhoneOfB", "TaxIdOfB",
                        "AccountBank", "BranchBank", "Description", "TotalPayment", "TextPayment",
                    };
                    // Representative metadata is a JSON array of name/value objects, flattened by
                    // GetRepresentativeValues into a list that alternates name and value.
                    var representativeOfA = item.MetadataContentObj.GetMetaFieldValue("RepresentativeOfA");
                    var representativeValuesOfA = GetRepresentativeValues(representativeOfA);
                    var representativeOfB = item.MetadataContentObj.GetMetaFieldValue("RepresentativeOfB");
                    var representativeValuesOfB = GetRepresentativeValues(representativeOfB);
                    // The node description may contain markup, so tags are removed before it goes
                    // into the merge field.
                    var description = StripHtmlTags(item.Description);
                    // A null or empty amount becomes an empty string, and text that is not a
                    // number is merged unchanged.
                    var totalPayment = FormatCurrency(item.MetadataContentObj.GetMetaFieldValue("TotalPayment"));
                    // AdUnitsOfA is taken from the FieldValueTexts of the first matching metadata
                    // entry and is null if none exists. For representative B, the JSON
                    // [{"name":"X","value":"Y"},{"name":"Z","value":"W"}] flattens to X,Y,Z,W.
                    // That fills B1a=X (index 0), B1b=Z (index 2), B2a=Y (index 1) and B2b=W
                    // (index 3). Representative A uses only the first pair, and missing entries
                    // come back as null.
                    var fieldValue = new string[] {
                        item.MetadataContentObj.FirstOrDefault(x => x.FieldName == "AdUnitsOfA")?.FieldValueTexts, representativeValuesOfA.ElementAtOrDefault(0), representativeValuesOfA.ElementAtOrDefault(1),
                        item.MetadataContentObj.GetMetaFieldValue("AddressOfA"), item.MetadataContentObj.GetMetaFieldValue("NumberPhoneOfA"), item.MetadataContentObj.GetMetaFieldValue("TaxIdOfA"),
                        item.MetadataContentObj.GetMetaFieldValue("AdUnitsOfB"),
                        representativeValuesOfB.ElementAtOrDefault(0), representativeValuesOfB.ElementAtOrDefault(2), representativeValuesOfB.ElementAtOrDefault(1), representativeValuesOfB.ElementAtOrDefault(3),
                        item.MetadataContentObj.GetMetaFieldValue("AddressOfB"), item.MetadataContentObj.GetMetaFieldValue("NumberPhoneOfB"), item.MetadataContentObj.GetMetaFieldValue("TaxIdOfB"),
                        item.MetadataContentObj.GetMetaFieldValue("AccountBank"), item.MetadataContentObj.GetMetaFieldValue("BranchBank"),
                        description, totalPayment,item.MetadataContentObj.GetMetaFieldValue("TextPayment")
                    };
                    // Runs the merge with the two positional arrays built above for this node.
                    document.MailMerge.Execute(fieldNames, fieldValue);
                }
            }
        }

        /// <summary>
        /// Xuất file word thanh lý hợp đồng
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<MemoryStream> ExportWordAdsLiquidationContract(Guid applicationId, NodeQueryModel model)
        {
            // Same flow as ExportWordAdsContract, but with the liquidation template and its own
            // field mapping.
            var applicationDBs = await _nodeService.GetAllAsync(applicationId, model);
            var listApplicationDBs = applicationDBs.Content.ToList();
            var webRootPath = _environment.WebRootPath;
            var docxFolderPath = "DocxTemplate";
            var filePath = Path.Combine(webRootPath, docxFolderPath, "TemplateLiquidationContract.docx");
            var virtualFilePath = Path.Combine(webRootPath, docxFolderPath, $"Virtual_TemplateLiquidationContract_{Guid.NewGuid()}.docx");

            WordFileHandler handler = null;
            try
            {
                // Copy the file to the virtual path
                File.Copy(filePath, virtualFilePath, true);
                // Open the word document
                handler = new WordFileHandler(virtualFilePath, FileMode.Open);
                // Map data to the word document
                MapDataToSheetWordLiquidation(handler, listApplicationDBs);
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Fixed message as in the contract export; the underlying error is in
                // InnerException.
                throw new ArgumentException("An error occurred while processing the Word document.", ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(virtualFilePath);
            }
        }
        /// <summary>
        /// Same merge as MapDataToSheetWord, except that TaxIdOfA is dropped and the node's Code is
        /// merged as a final field.
        /// </summary>
        private void MapDataToSheetWordLiquidation(WordFileHandler handler, List<GALREVAN.FileManagementService.Entities.NodeEntity> data)
        {
            //config style with document
            handler.DefaultConfigureWord();
            var document = handler.GetDocument();

            if (data != null && data.Count > 0)
            {
                foreach (var item in data)
                {
                    // Also 19 positional names. Code comes last, so it must stay the last value in
                    // the array below.
                    var fieldNames = new string[] {
                        "AdUnitsOfA", "RepresentativeOfA1a", "RepresentativeOfA2a",  "AddressOfA", "NumberPhoneOfA",
                        "AdUnitsOfB", "RepresentativeOfB1a", "RepresentativeOfB1b", "RepresentativeOfB2a", "RepresentativeOfB2b", "AddressOfB", "NumberPhoneOfB", "TaxIdOfB",
                        "AccountBank", "BranchBank", "Description", "TotalPayment", "TextPayment", "Code"
                    };
                    var representativeOfA = item.MetadataContentObj.GetMetaFieldValue("RepresentativeOfA");
                    var representativeValuesOfA = GetRepresentativeValues(representativeOfA);
                    var representativeOfB = item.MetadataContentObj.GetMetaFieldValue("RepresentativeOfB");
                    var representativeValuesOfB = GetRepresentativeValues(representativeOfB);
                    var description = StripHtmlTags(item.Description);
                    var totalPayment = FormatCurrency(item.MetadataContentObj.GetMetaFieldValue("TotalPayment"));
                    // The representative index pattern matches the contract merge, so the same
                    // flattened list order applies.
                    var fieldValue = new string[] {
                        item.MetadataContentObj.FirstOrDefault(x => x.FieldName == "AdUnitsOfA")?.FieldValueTexts, representativeValuesOfA.ElementAtOrDefault(0), representativeValuesOfA.ElementAtOrDefault(1),
                        item.MetadataContentObj.GetMetaFieldValue("AddressOfA"), item.MetadataContentObj.GetMetaFieldValue("NumberPhoneOfA"),
                        item.MetadataContentObj.GetMetaFieldValue("AdUnitsOfB"),
                        representativeValuesOfB.ElementAtOrDefault(0), representativeValuesOfB.ElementAtOrDefault(2), representativeValuesOfB.ElementAtOrDefault(1), representativeValuesOfB.ElementAtOrDefault(3),
                        item.MetadataContentObj.GetMetaFieldValue("AddressOfB"), item.MetadataContentObj.GetMetaFieldValue("NumberPhoneOfB"), item.MetadataContentObj.GetMetaFieldValue("TaxIdOfB"),
                        item.MetadataContentObj.GetMetaFieldValue("AccountBank"), item.MetadataContentObj.GetMetaFieldValue("BranchBank"),
                        description, totalPayment,item.MetadataContentObj.GetMetaFieldValue("TextPayment"), item.Code //ma hopp dong
                    };
                    // Merges this node's 19 values into the shared document.
                    document.MailMerge.Execute(fieldNames, fieldValue);
                }
            }
        }
        /// <summary>
        /// Returns the blank contract template after default Word configuration, with no data
        /// merged. The temporary copy and cleanup steps are the same as in the filled exports.
        /// </summary>
        public async Task<MemoryStream> ExportTemplateAdsContract()
        {
            var webRootPath = _environment.WebRootPath;
            var docxFolderPath = "DocxTemplate";
            var filePath = Path.Combine(webRootPath, docxFolderPath, "BlankTemplateAdsContract.docx");
            var virtualFilePath = Path.Combine(webRootPath, docxFolderPath, $"Virtual_BlankTemplateAdsContract_{Guid.NewGuid()}.docx");

            WordFileHandler handler = null;
            try
            {
                // Copy the file to the virtual path
                File.Copy(filePath, virtualFilePath, true);
                // Open the word document
                handler = new WordFileHandler(virtualFilePath, FileMode.Open);
                handler.DefaultConfigureWord();
                handler.GetDocument(); // get file word
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException("An error occurred while processing the Word document.", ex);
            }
            finally
            {
                handler?.Dispose(); // Dispose of the handler to release the file
                File.Delete(virtualFilePath); // Delete the temporary file
            }
        }
        /// <summary>
        /// Same as ExportTemplateAdsContract, but for the blank liquidation template.
        /// </summary>
        public async Task<MemoryStream> ExportTemplateAdsLiquidationContract()
        {
            var webRootPath = _environment.WebRootPath;
            var docxFolderPath = "DocxTemplate";
            var filePath = Path.Combine(webRootPath, docxFolderPath, "BlankTemplateAdsLiquidationContract.docx");
            var virtualFilePath = Path.Combine(webRootPath, docxFolderPath, $"Virtual_BlankTemplateAdsLiquidationContract_{Guid.NewGuid()}.docx");

            WordFileHandler handler = null;
            try
            {
                // Copy the file to the virtual path
                File.Copy(filePath, virtualFilePath, true);
                // Open the word document
                handler = new WordFileHandler(virtualFilePath, FileMode.Open);
                handler.DefaultConfigureWord();
                handler.GetDocument(); // get file word
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException("An error occurred while processing the Word document.", ex);
            }
            finally
            {
                handler?.Dispose(); // Dispose of the handler to release the file
                File.Delete(virtualFilePath); // Delete the temporary file
            }
        }
        /// <summary>
        /// Flattens a JSON array of objects into name0, value0, name1, value1 and so on. Empty
        /// input, or input that is not a JSON array, yields an empty list.
        /// </summary>
        private List<string> GetRepresentativeValues(string jsonString)
        {
            var values = new List<string>();
            if (!string.IsNullOrEmpty(jsonString))
            {
                // Parse and shape errors are swallowed. If a later element is not an object, its
                // indexer throws and the list keeps only the pairs added before it.
                try
                {
                    var jsonArray = JArray.Parse(jsonString);
                    foreach (var obj in jsonArray)
                    {
                        // A missing key adds null instead of being skipped, so names stay at even
                        // indexes and values at odd ones, which the merge index pattern relies on.
                        values.Add(obj["name"]?.ToString());
                        values.Add(obj["value"]?.ToString());
                    }
                }
                catch (Exception) { }
            }
            return values;
        }
        /// <summary>
        /// Removes markup tags as plain text. For example, "&lt;p&gt;Hi
        /// &lt;b&gt;there&lt;/b&gt;&lt;/p&gt;" becomes "Hi there", while entities such as &amp;amp;
        /// are left as they are.
        /// </summary>
        private string StripHtmlTags(string html)
        {
            if (string.IsNullOrEmpty(html))
                return string.Empty;

            // The lazy .*? stops at the first closing bracket, so each tag is removed on its own.
            // Since . does not match a newline, a tag that spans lines is left in place.
            return Regex.Replace(html, "<.*?>", string.Empty);
        }
        /// <summary>
        /// Formats a numeric string as a whole number with dot thousand separators, for example
        /// "1500" becomes "1.500" and "-2500000" becomes "-2.500.000".
        /// </summary>
        private string FormatCurrency(string numberString)
        {
            if (string.IsNullOrEmpty(numberString))
                return string.Empty;

            // No culture is passed, so parsing follows the current culture's decimal and group
            // separators.
            if (decimal.TryParse(numberString, out var value))
            {
                // Invariant formatting inserts commas, which are then turned into dots. Any
                // fraction is rounded away: "1234567.89", read in a culture that uses a dot as the
                // decimal separator, becomes 1,234,568 and then "1.234.568".
                return value.ToString("#,##0", CultureInfo.InvariantCulture).Replace(",", ".");
            }
            // Input that does not parse as a decimal, such as "abc", is returned exactly as given.
            return numberString;
        }
        #endregion
    }
}
