/*
 * Reads one application's ads from the AdsContents table with Dapper over the EF Core context's
 * connection, joining in supplier and type names. Dapper fills AdsContentModel by matching the
 * column aliases to property names. The returned Pagination wraps every matching row, with no
 * paging applied.
 */
using Dapper;
using GALREVAN.AdsMng.Business.Models;
using GALREVAN.AdsMng.ExtendDb;
using GALREVAN.Framework.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace GALREVAN.AdsMng.Business
{
    public interface IAdsContentRepository
    {
        Task<Pagination<AdsContentModel>> GetAllAsync(Guid applicationId, AdsContentQueryModel queryModel);
    }

    public class AdsContentRepository : IAdsContentRepository
    {
        private readonly AdsMngExtendDbContext _dbContext;

        public AdsContentRepository(AdsMngExtendDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// The application's ads with their supplier and type names, ordered by publish date. The
        /// date range is inclusive and each open end leaves that side unbounded.
        /// </summary>
        public async Task<Pagination<AdsContentModel>> GetAllAsync(Guid applicationId, AdsContentQueryModel queryModel)
        {
            // The LEFT JOINs keep ads whose supplier or type row is missing, and give those ads
            // null names. Once either bound is given, a NULL PublishStartDate fails the range
            // test, because a comparison with NULL is not true. MariaDB sorts NULLs first in
            // ascending order. A date-only ToDate of 2026-12-03 means midnight, so an ad at 23:30
            // that day is left out.
            var sql = @"SELECT a.Name, s.Name AS AdsSupplierName, t.Name AS AdsTypeName, a.RelatedObject, a.PublishStartDate
                FROM AdsContents a
                LEFT JOIN AdsSuppliers s ON s.Id = a.AdsSupplierId
                LEFT JOIN AdsTypes t ON t.Id = a.AdsTypeId
                WHERE a.ApplicationId = @ApplicationId
                    AND (@FromDate IS NULL OR a.PublishStartDate >= @FromDate)
                    AND (@ToDate IS NULL OR a.PublishStartDate <= @ToDate)
                ORDER BY a.PublishStartDate";
            // Dapper binds each anonymous member by name to @ApplicationId, @FromDate and @ToDate.
            // A null DateTime? is sent as NULL, which makes its IS NULL branch true.
            var parameters = new { ApplicationId = applicationId, queryModel.FromDate, queryModel.ToDate };
            // GetDbConnection hands over the context's connection without opening it; Dapper opens
            // a closed connection for the query and closes it again afterwards.
            var content = await _dbContext.Database.GetDbConnection().QueryAsync<AdsContentModel>(sql, parameters);
            return new Pagination<AdsContentModel> { Content = content };
        }
    }
}
