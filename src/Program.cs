/*
 * Wires a minimal API to one MariaDB context and to Hangfire with in-memory storage. Every route
 * sits under /api/{applicationId}, binds its query string to a query model through [AsParameters],
 * and calls the scoped statistics service. The GET routes return JSON, or a download through
 * FileResult. The POST rebuild route only enqueues a background job and returns its id.
 */
using GALREVAN.AdsMng.Business;
using GALREVAN.AdsMng.Business.Models;
using GALREVAN.AdsMng.ExtendBusiness;
using GALREVAN.AdsMng.ExtendBusiness.Models;
using GALREVAN.AdsMng.ExtendDb;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Models;
using Hangfire;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Threading.Tasks;

var builder = WebApplication.CreateBuilder(args);
// A fixed MariaDB 10.11 server version is given, so none is detected from the server; the tests
// read the same "AdsMng" connection string.
builder.Services.AddDbContext<AdsMngExtendDbContext>(options =>
    options.UseMySql(builder.Configuration.GetConnectionString("AdsMng"), new MariaDbServerVersion(new Version(10, 11))));
builder.Services.AddScoped<IAdsContentRepository, AdsContentRepository>();
builder.Services.AddScoped<INodeService, NodeService>();
// The concrete class is registered on its own, and the interface resolves to that same scoped
// instance. Hangfire jobs, which name the class, and endpoints, which name the interface, both get
// it from DI.
builder.Services.AddScoped<ETLAdsStatisticService>();
builder.Services.AddScoped<IETLAdsStatisticService>(services => services.GetRequiredService<ETLAdsStatisticService>());
// Jobs, and anything job filters keep in storage, live in process memory: they are lost on restart
// and not shared with other instances.
builder.Services.AddHangfire(configuration => configuration.UseInMemoryStorage());
// Runs a Hangfire worker inside this web process, so rebuild jobs run here.
builder.Services.AddHangfireServer();

var app = builder.Build();
const string xlsx = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
const string docx = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
// Awaits the export, then hands its stream to Results.File with the content type and download file
// name.
static async Task<IResult> FileResult(Task<MemoryStream> export, string contentType, string fileName) => Results.File(await export, contentType, fileName);

// The :guid constraint means a segment that is not a GUID matches no route, which gives 404.
var api = app.MapGroup("/api/{applicationId:guid}");
// FromDate is a non-nullable DateTime, so a missing or unparsable value fails binding with 400
// before the service is called.
api.MapGet("/statistics/by-supplier", (Guid applicationId, [AsParameters] AdsStatisticBySupplierQueryModel query, IETLAdsStatisticService service) =>
    service.GetAllAdsStatisticBySupllier(applicationId, query));
api.MapGet("/statistics/max-by-supplier", (Guid applicationId, [AsParameters] AdsStatisticBySupplierQueryModel query, IETLAdsStatisticService service) =>
    service.GetAdsStatisticMaxBySupplier(applicationId, query));
// Enqueued on the concrete class, so that Hangfire reads the filter attribute of its method; a refused copy answers null.
api.MapPost("/statistics/rebuild", (Guid applicationId, [AsParameters] AdsStatisticBySupplierQueryModel query, IBackgroundJobClient jobs) =>
    new { JobId = jobs.Enqueue<ETLAdsStatisticService>(service => service.InsertDataAdsStatistics(applicationId, query.FromDate, query.AdsSupplierId, query.ToDate)) });
api.MapGet("/statistics/by-supplier/excel", (Guid applicationId, [AsParameters] AdsStatisticBySupplierQueryModel query, IETLAdsStatisticService service) =>
    FileResult(service.ExportExcelBySupplier(applicationId, query), xlsx, "StatisticAdsBySupplier.xlsx"));
api.MapGet("/statistics/max-by-supplier/excel", (Guid applicationId, [AsParameters] AdsStatisticBySupplierQueryModel query, IETLAdsStatisticService service) =>
    FileResult(service.ExportExcelByMaxSupplier(applicationId, query), xlsx, "StatisticAdsMaxBySupplier.xlsx"));
// Both dates of AdsContentQueryModel are nullable, so this route also answers with no query
// string, as the tests call it.
api.MapGet("/ads/by-time/excel", (Guid applicationId, [AsParameters] AdsContentQueryModel query, IETLAdsStatisticService service) =>
    FileResult(service.ExportExcelAdsByTime(applicationId, query), xlsx, "ReportAdsByTime.xlsx"));
api.MapGet("/contract/word", (Guid applicationId, [AsParameters] NodeQueryModel query, IETLAdsStatisticService service) =>
    FileResult(service.ExportWordAdsContract(applicationId, query), docx, "Contract.docx"));
api.MapGet("/liquidation-contract/word", (Guid applicationId, [AsParameters] NodeQueryModel query, IETLAdsStatisticService service) =>
    FileResult(service.ExportWordAdsLiquidationContract(applicationId, query), docx, "LiquidationContract.docx"));
// The blank templates use no application data, yet the route still needs a GUID segment to match.
api.MapGet("/contract/blank", (IETLAdsStatisticService service) =>
    FileResult(service.ExportTemplateAdsContract(), docx, "BlankContract.docx"));
api.MapGet("/liquidation-contract/blank", (IETLAdsStatisticService service) =>
    FileResult(service.ExportTemplateAdsLiquidationContract(), docx, "BlankLiquidationContract.docx"));

// Runs until shutdown; the tests start this same code through WebApplicationFactory<Program>.
app.Run();
