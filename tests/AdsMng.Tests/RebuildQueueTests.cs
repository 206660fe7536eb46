using GALREVAN.AdsMng.ExtendBusiness;
using Hangfire;
using Hangfire.AspNetCore;
using Hangfire.InMemory;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AdsMng.Tests;

public class RebuildQueueTests : AdsTestBase
{
    public RebuildQueueTests(WebApplicationFactory<Program> app) : base(app)
    {
    }

    [Fact]
    public async Task Rebuild_RefusesASecondCopyWithTheSameArgumentsUntilTheFirstHasRun()
    {
        var storage = new InMemoryStorage();
        var client = new BackgroundJobClient(storage);
        string Enqueue(int day) => client.Enqueue<ETLAdsStatisticService>(x => x.InsertDataAdsStatistics(ApplicationId, new DateTime(2026, 12, day), null, null));

        var first = Enqueue(1);
        Assert.NotNull(first);
        Assert.Null(Enqueue(1));
        Assert.NotNull(Enqueue(2));

        var options = new BackgroundJobServerOptions { Activator = new AspNetCoreJobActivator(App.Services.GetRequiredService<IServiceScopeFactory>()) };
        using (new BackgroundJobServer(options, storage))
        {
            await WaitForJob(storage, first);
        }
        Assert.NotNull(Enqueue(1));
    }
}
