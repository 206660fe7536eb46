/*
 * Shared base for the integration tests. One WebApplicationFactory hosts the real Program for the
 * collection, and each test instance gets a fresh application id. Helpers seed MariaDB rows
 * directly over MySqlConnector with the app's own connection string, then read results over HTTP
 * or SQL. Every row a test inserts carries its own ApplicationId, so the tests don't see each
 * other's data, and nothing is deleted afterwards.
 */
using System.Net.Http.Json;
using Dapper;
using GALREVAN.AdsMng.ExtendEntities;
using Hangfire;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Xunit;

namespace AdsMng.Tests;

/// <summary>One app for all tests, run one at a time.</summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<WebApplicationFactory<Program>>
{
}

/// <summary>Each test works on its own new application id in the database that start-mariadb.sh starts.</summary>
[Collection("app")]
public abstract class AdsTestBase
{
    protected readonly WebApplicationFactory<Program> App;
    protected readonly HttpClient Client;
    /// <summary>
    /// New for every test, since xUnit creates one class instance per test; it keeps apart the data
    /// each test writes.
    /// </summary>
    protected readonly Guid ApplicationId = Guid.NewGuid();

    protected AdsTestBase(WebApplicationFactory<Program> app)
    {
        App = app;
        Client = app.CreateClient();
    }

    protected string Url(string path) => $"/api/{ApplicationId}/{path}";

    /// <summary>
    /// Opens a new connection on every call from the app's configuration, so the tests and the app
    /// use the same database.
    /// </summary>
    protected async Task<List<T>> Query<T>(string sql, object parameters = null)
    {
        await using var connection = new MySqlConnection(App.Services.GetRequiredService<IConfiguration>().GetConnectionString("AdsMng"));
        return (await connection.QueryAsync<T>(sql, parameters)).ToList();
    }

    /// <summary>
    /// Runs statements for their effect only: inserts return no rows, so the empty List&lt;int&gt;
    /// is thrown away.
    /// </summary>
    protected Task Execute(string sql, object parameters) => Query<int>(sql, parameters);

    protected async Task<Guid> AddSupplier(string name)
    {
        var id = Guid.NewGuid();
        // A positional insert that relies on the table's columns being Id and then Name.
        await Execute("INSERT INTO AdsSuppliers VALUES (@id, @name)", new { id, name });
        return id;
    }

    /// <summary>
    /// Each call adds its own AdsTypes row named Banner, so no two ads share a type. RelatedObject
    /// is JSON built by interpolation: objectName "News" gives {"ObjectName":"News"}. A null
    /// publishStartDate stores NULL, and a date string is parsed by MariaDB.
    /// </summary>
    protected Task AddAd(Guid supplierId, string publishStartDate, string name = "Ad", string objectName = "Home") =>
        Execute("INSERT INTO AdsTypes VALUES (@typeId, 'Banner'); INSERT INTO AdsContents VALUES (UUID(), @ApplicationId, @name, @supplierId, @typeId, @related, @publishStartDate)",
            new { typeId = Guid.NewGuid(), ApplicationId, name, supplierId, related = $"{{\"ObjectName\":\"{objectName}\"}}", publishStartDate });

    /// <summary>
    /// Seeds the stored count table directly, without the rebuild job; day is a date string such as
    /// 2026-12-01.
    /// </summary>
    protected Task AddStored(Guid supplierId, string supplierName, string day, int numberOfAds) =>
        Execute("INSERT INTO AdsContentStatisticBySuppliers VALUES (UUID(), @ApplicationId, @supplierId, @supplierName, @day, @numberOfAds)",
            new { ApplicationId, supplierId, supplierName, day, numberOfAds });

    /// <summary>Two suppliers: A has 2 ads on 1/12 and 1 on 2/12; B has 1 on 2/12, 3/12 (late) and 5/12.</summary>
    protected async Task<(Guid A, Guid B)> AddAdsOfTwoSuppliers()
    {
        var a = await AddSupplier("Supplier A");
        var b = await AddSupplier("Supplier B");
        await AddAd(a, "2026-12-01 09:00");
        await AddAd(a, "2026-12-01 15:00");
        await AddAd(a, "2026-12-02 10:00");
        await AddAd(b, "2026-12-02 11:00");
        // This ad is at 23:30 on the last day. A ToDate of 2026-12-03 read as midnight would drop
        // it, and that is what the by-supplier test checks.
        await AddAd(b, "2026-12-03 23:30");
        await AddAd(b, "2026-12-05 08:00");
        return (a, b);
    }

    /// <summary>
    /// One comparable line per row, such as "Supplier A 2026-12-01 2"; the time of day is dropped.
    /// </summary>
    protected static string[] Lines(IEnumerable<AdsContentStatisticBySupplier> rows) =>
        rows.Select(x => $"{x.AdsSupplierName} {x.PublishStartDate:yyyy-MM-dd} {x.NumberOfAds}").ToArray();

    protected async Task<List<AdsContentStatisticBySupplier>> GetStatistics(string path) =>
        await Client.GetFromJsonAsync<List<AdsContentStatisticBySupplier>>(Url(path));

    protected static async Task WaitForJob(JobStorage storage, string jobId)
    {
        using var connection = storage.GetConnection();
        // Polls every 100 ms for up to 100 tries, about ten seconds. The final assert then fails
        // with whatever state a failed or unfinished job reached.
        for (var i = 0; i < 100 && connection.GetStateData(jobId)?.Name != "Succeeded"; i++)
            await Task.Delay(100);
        Assert.Equal("Succeeded", connection.GetStateData(jobId)?.Name);
    }
}
