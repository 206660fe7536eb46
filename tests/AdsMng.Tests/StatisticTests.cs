/*
 * Checks the statistics JSON routes and the rebuild job against MariaDB: daily counts per supplier
 * taken from the ads, each supplier's top day read from the stored table, a rebuild that replaces
 * stored rows only inside its range, and refusal of a second rebuild job with the same arguments
 * until the first has run.
 */
using System.Net.Http.Json;
using GALREVAN.AdsMng.ExtendBusiness;
using GALREVAN.AdsMng.ExtendEntities;
using Hangfire;
using Hangfire.AspNetCore;
using Hangfire.InMemory;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AdsMng.Tests;

public class StatisticTests : AdsTestBase
{
    public StatisticTests(WebApplicationFactory<Program> app) : base(app)
    {
    }

    [Fact]
    public async Task BySupplier_CountsEachSupplierPerDayOverTheWholeLastDay()
    {
        await AddAdsOfTwoSuppliers();

        // ToDate 2026-12-03 has to take in B's ad at 23:30 that day, so the range covers the whole
        // last day; B's 5/12 ad stays out.
        var rows = await GetStatistics("statistics/by-supplier?FromDate=2026-12-01&ToDate=2026-12-03");

        // Rows must come ordered by day; the order within one day isn't checked, hence the sorted
        // comparison that follows.
        Assert.Equal(rows.OrderBy(x => x.PublishStartDate), rows);
        Assert.Equal(new[] { "Supplier A 2026-12-01 2", "Supplier A 2026-12-02 1", "Supplier B 2026-12-02 1", "Supplier B 2026-12-03 1" },
            Lines(rows).Order());
        // Each row has to carry the requesting application's id.
        Assert.All(rows, x => Assert.Equal(ApplicationId, x.ApplicationId));
    }

    [Fact]
    public async Task BySupplier_TakesOneSupplierAndAnOpenToDate()
    {
        var (_, b) = await AddAdsOfTwoSuppliers();

        // With no ToDate the range stays open, so B's ad on 5/12 is counted; A is filtered out by
        // supplier id.
        var rows = await GetStatistics($"statistics/by-supplier?FromDate=2026-12-02&AdsSupplierId={b}");

        Assert.Equal(new[] { "Supplier B 2026-12-02 1", "Supplier B 2026-12-03 1", "Supplier B 2026-12-05 1" }, Lines(rows));
    }

    [Fact]
    public async Task MaxBySupplier_TakesEachSuppliersTopDayInTheRangeFromTheLoadedTable()
    {
        var a = Guid.NewGuid();
        var b = Guid.NewGuid();
        // A has 5 on both 2/12 and 4/12, and 9 on 10/12, outside the range. The expected 5 on 2/12
        // shows that a tie goes to the earlier day and that days out of range are ignored. The
        // expected order puts B's 1/12 row first.
        await AddStored(a, "Supplier A", "2026-12-01", 3);
        await AddStored(a, "Supplier A", "2026-12-04", 5);
        await AddStored(a, "Supplier A", "2026-12-02", 5);
        await AddStored(a, "Supplier A", "2026-12-10", 9);
        await AddStored(b, "Supplier B", "2026-12-01", 1);

        var rows = await GetStatistics("statistics/max-by-supplier?FromDate=2026-12-01&ToDate=2026-12-05");

        Assert.Equal(new[] { "Supplier B 2026-12-01 1", "Supplier A 2026-12-02 5" }, Lines(rows));
    }

    [Fact]
    public async Task Rebuild_ReplacesTheStoredRowsInItsRangeAndKeepsTheOthers()
    {
        var (a, b) = await AddAdsOfTwoSuppliers();
        // 30/11 lies before the range and 5/12 after it, so both stored rows survive. The 99 on
        // 2/12 is inside the range and is replaced by the recomputed 1.
        await AddStored(a, "Supplier A", "2026-11-30", 7);
        await AddStored(a, "Supplier A", "2026-12-02", 99);
        await AddStored(b, "Supplier B", "2026-12-05", 4);

        var response = await Client.PostAsync(Url("statistics/rebuild?FromDate=2026-12-01&ToDate=2026-12-03"), null);
        // The anonymous JobId comes back as "jobId" under the default camel-case JSON naming.
        var jobId = (await response.Content.ReadFromJsonAsync<Dictionary<string, string>>())["jobId"];
        // The job runs on the app's own Hangfire server, so the wait uses the app's JobStorage.
        await WaitForJob(App.Services.GetRequiredService<JobStorage>(), jobId);

        var stored = await Query<AdsContentStatisticBySupplier>(
            "SELECT * FROM AdsContentStatisticBySuppliers WHERE ApplicationId = @ApplicationId", new { ApplicationId });
        Assert.Equal(new[] { "Supplier A 2026-11-30 7", "Supplier A 2026-12-01 2", "Supplier A 2026-12-02 1", "Supplier B 2026-12-02 1", "Supplier B 2026-12-03 1", "Supplier B 2026-12-05 4" },
            Lines(stored).Order());
    }

    [Fact]
    public async Task Rebuild_RefusesASecondCopyWithTheSameArgumentsUntilTheFirstHasRun()
    {
        // A separate in-memory storage with no server yet, so the enqueued jobs stay queued and
        // their fingerprints stay set.
        var storage = new InMemoryStorage();
        var client = new BackgroundJobClient(storage);
        // Enqueues on the concrete class so that the method's filter applies; the calls differ
        // only by day.
        string Enqueue(int day) => client.Enqueue<ETLAdsStatisticService>(x => x.InsertDataAdsStatistics(ApplicationId, new DateTime(2026, 12, day), null, null));

        var first = Enqueue(1);
        Assert.NotNull(first);
        // Same arguments while the first job is still queued, so creation is canceled and Enqueue
        // returns null.
        Assert.Null(Enqueue(1));
        // A different day serializes to different arguments, which gives a different fingerprint
        // key, so this job is accepted.
        Assert.NotNull(Enqueue(2));

        // Jobs are activated from the app's DI container, one scope per job, so they use the app's
        // ETLAdsStatisticService and database.
        var options = new BackgroundJobServerOptions { Activator = new AspNetCoreJobActivator(App.Services.GetRequiredService<IServiceScopeFactory>()) };
        // Running the first job to the end removes its fingerprint; disposing the server stops it
        // afterwards.
        using (new BackgroundJobServer(options, storage))
        {
            await WaitForJob(storage, first);
        }
        // With the first run finished, the same arguments are accepted again.
        Assert.NotNull(Enqueue(1));
    }
}
