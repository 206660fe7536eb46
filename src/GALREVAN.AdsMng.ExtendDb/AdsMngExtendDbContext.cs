/*
 * EF Core context whose only mapped set is the stored daily counts per supplier; the services also
 * borrow its connection for raw Dapper queries on other tables.
 */
using GALREVAN.AdsMng.ExtendEntities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.AdsMng.ExtendDb
{
    public class AdsMngExtendDbContext : DbContext
    {
        public AdsMngExtendDbContext(DbContextOptions<AdsMngExtendDbContext> options) : base(options)
        {
        }

        public DbSet<AdsContentStatisticBySupplier> AdsContentStatisticBySuppliers { get; set; }
    }
}
