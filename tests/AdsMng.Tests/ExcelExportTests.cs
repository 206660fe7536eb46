/*
 * Exercises the Excel routes end to end. Each test seeds rows, downloads the workbook, checks its
 * content type and first header cell, and compares the data rows as pipe-joined formatted text.
 * Dates appear as dd/MM/yyyy, and the first column is a running number from 1.
 */
using ClosedXML.Excel;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace AdsMng.Tests;

public class ExcelExportTests : AdsTestBase
{
    public ExcelExportTests(WebApplicationFactory<Program> app) : base(app)
    {
    }

    /// <summary>The cells of the first sheet as text, one line a row from row 2.</summary>
    private async Task<string[]> GetRows(string path)
    {
        var response = await Client.GetAsync(Url(path));
        Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", response.Content.Headers.ContentType?.MediaType);
        // Parses the response body as a workbook; a body that is not an xlsx throws here.
        using var workbook = new XLWorkbook(await response.Content.ReadAsStreamAsync());
        var sheet = workbook.Worksheet(1);
        Assert.Equal("STT", sheet.Cell("A1").GetString());
        // Row 1 is the header. Each later used row is read from column 1 to the sheet's last used
        // column, so empty trailing cells still appear: the Draft row with no date ends in a bare
        // "|".
        return sheet.RowsUsed().Skip(1)
            .Select(row => string.Join("|", row.Cells(1, sheet.LastColumnUsed().ColumnNumber()).Select(cell => cell.GetFormattedString())))
            .ToArray();
    }

    [Fact]
    public async Task BySupplier_WritesOneRowPerSupplierAndDay()
    {
        await AddAdsOfTwoSuppliers();

        // From 2026-12-03 with no ToDate, only Supplier B's ads on 3/12 and 5/12 remain, each
        // counted once.
        var rows = await GetRows("statistics/by-supplier/excel?FromDate=2026-12-03");

        Assert.Equal(new[] { "1|Supplier B|03/12/2026|1", "2|Supplier B|05/12/2026|1" }, rows);
    }

    [Fact]
    public async Task MaxBySupplier_WritesEachSuppliersTopDay()
    {
        var a = Guid.NewGuid();
        // Supplier A has two stored days, 3 ads and 8 ads, and the export keeps only the top one,
        // 8 on 2/12.
        await AddStored(a, "Supplier A", "2026-12-01", 3);
        await AddStored(a, "Supplier A", "2026-12-02", 8);

        var rows = await GetRows("statistics/max-by-supplier/excel?FromDate=2026-12-01");

        Assert.Equal(new[] { "1|Supplier A|02/12/2026|8" }, rows);
    }

    [Fact]
    public async Task BySupplier_RangeWithNoRowsGivesTheHeaderAlone()
    {
        // A fresh application id has no rows, so the sheet holds only the header.
        Assert.Empty(await GetRows("statistics/by-supplier/excel?FromDate=2026-12-01"));
    }

    [Fact]
    public async Task AdsByTime_WritesEachAdAndLeavesAMissingPublishDateEmpty()
    {
        var a = await AddSupplier("Supplier A");
        await AddAd(a, "2026-12-02 10:00", "Spring sale", "News");
        // With no publish date, this Draft row sorts first and leaves the date cell empty.
        await AddAd(a, null, "Draft");

        var rows = await GetRows("ads/by-time/excel");

        // Columns are the number, ad name, supplier, related object name, type and publish date.
        Assert.Equal(new[] { "1|Draft|Supplier A|Home|Banner|", "2|Spring sale|Supplier A|News|Banner|02/12/2026" }, rows);
    }

    [Theory]
    [InlineData("statistics/by-supplier/excel?FromDate=2026-12-01")]
    [InlineData("ads/by-time/excel")]
    public async Task ExportsAtTheSameTime_AllSucceed(string path)
    {
        // Sixteen requests for the same export at once, and every one must succeed.
        var responses = await Task.WhenAll(Enumerable.Range(0, 16).Select(_ => Client.GetAsync(Url(path))));

        Assert.All(responses, x => Assert.True(x.IsSuccessStatusCode));
    }
}
