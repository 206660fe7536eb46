/*
 * Integration tests that insert a node row straight into the database, request Word exports over
 * HTTP and check the paragraph text of the returned OpenXML document. AddContractNode stores the
 * metadata as a JSON array of field name and value records. GetParagraphs checks the media type
 * and that no merge field is left. Each test then matches whole paragraph strings, and the last
 * one sends sixteen requests at once to each route.
 */
using System.Text.Json;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace AdsMng.Tests;

public class WordExportTests : AdsTestBase
{
    public WordExportTests(WebApplicationFactory<Program> app) : base(app)
    {
    }

    private async Task<Guid> AddContractNode(string representativeOfA, string totalPayment)
    {
        var id = Guid.NewGuid();
        // The representatives are JSON text nested inside FieldValue. Party B has two people, so
        // the export should give one "Đại diện" line for each. TotalPayment is passed through
        // unchanged, so tests can supply text that is not a number.
        var metadata = JsonSerializer.Serialize(new object[]
        {
            new { FieldName = "AdUnitsOfA", FieldValue = "unit-a-id", FieldValueTexts = "Công ty A" },
            new { FieldName = "RepresentativeOfA", FieldValue = representativeOfA },
            new { FieldName = "RepresentativeOfB", FieldValue = "[{\"name\":\"Trần B1\",\"value\":\"Giám đốc\"},{\"name\":\"Lê B2\",\"value\":\"Phó giám đốc\"}]" },
            new { FieldName = "TaxIdOfA", FieldValue = "0101" },
            new { FieldName = "TotalPayment", FieldValue = totalPayment },
        });
        // The VALUES list is positional, so it follows the column order of Nodes: id, application,
        // code, HTML content, then metadata.
        await Execute("INSERT INTO Nodes VALUES (@id, @ApplicationId, 'HD-01', '<p>Banner <b>trang chủ</b></p>', @metadata)",
            new { id, ApplicationId, metadata });
        return id;
    }

    /// <summary>The text of each paragraph; fails while a merge field is left.</summary>
    private async Task<string[]> GetParagraphs(string path)
    {
        var response = await Client.GetAsync(Url(path));
        Assert.Equal("application/vnd.openxmlformats-officedocument.wordprocessingml.document", response.Content.Headers.ContentType?.MediaType);
        using var document = WordprocessingDocument.Open(await response.Content.ReadAsStreamAsync(), false);
        var body = document.MainDocumentPart.Document.Body;
        Assert.Empty(body.Descendants<SimpleField>());
        // Elements takes only the paragraphs directly under the body, so text inside tables is not
        // returned.
        return body.Elements<Paragraph>().Select(x => x.InnerText).ToArray();
    }

    [Fact]
    public async Task Contract_FillsEveryFieldFromTheNode()
    {
        var id = await AddContractNode("[{\"name\":\"Nguyễn Văn A\",\"value\":\"Giám đốc\"}]", "1234567");

        var text = await GetParagraphs($"contract/word?Id={id}");

        Assert.Contains("BÊN A (Bên thuê quảng cáo): Công ty A", text);
        // Four spaces separate the name from the "Chức vụ" label. An exact match therefore fails
        // if that spacing changes.
        Assert.Contains("Đại diện: Nguyễn Văn A    Chức vụ: Giám đốc", text);
        Assert.Contains("Điện thoại:     Mã số thuế: 0101", text);
        Assert.Contains("Đại diện: Trần B1    Chức vụ: Giám đốc", text);
        Assert.Contains("Đại diện: Lê B2    Chức vụ: Phó giám đốc", text);
        // The tags are stripped from the stored HTML '<p>Banner <b>trang chủ</b></p>', leaving
        // "Banner trang chủ".
        Assert.Contains("Điều 1. Nội dung: Banner trang chủ", text);
        // 1234567 is written with dot thousands separators as 1.234.567. The amount in words is
        // left empty.
        Assert.Contains("Điều 2. Tổng giá trị hợp đồng: 1.234.567 đồng (Bằng chữ: ).", text);
    }

    [Fact]
    public async Task LiquidationContract_FillsTheCodeOfTheNode()
    {
        var id = await AddContractNode("[{\"name\":\"Nguyễn Văn A\",\"value\":\"Giám đốc\"}]", "1234567");

        var text = await GetParagraphs($"liquidation-contract/word?Id={id}");

        Assert.Contains("Căn cứ hợp đồng quảng cáo số: HD-01", text);
        Assert.Contains("Đại diện: Lê B2    Chức vụ: Phó giám đốc", text);
        Assert.Contains("Điều 2. Giá trị thanh lý: 1.234.567 đồng (Bằng chữ: ). Hai bên đã hoàn thành nghĩa vụ và không còn khiếu nại.", text);
    }

    [Fact]
    public async Task Contract_RepresentativesNotJsonAndAnAmountNotANumberStillGiveADocument()
    {
        // A representative that is not JSON gives an empty name and title. An amount that is not a
        // number is copied through as written.
        var id = await AddContractNode("Nguyễn Văn A", "một triệu");

        var text = await GetParagraphs($"contract/word?Id={id}");

        Assert.Contains("Đại diện:     Chức vụ: ", text);
        Assert.Contains("Điều 2. Tổng giá trị hợp đồng: một triệu đồng (Bằng chữ: ).", text);
    }

    [Theory]
    [InlineData("contract/blank", "HỢP ĐỒNG QUẢNG CÁO")]
    [InlineData("liquidation-contract/blank", "BIÊN BẢN THANH LÝ HỢP ĐỒNG QUẢNG CÁO")]
    public async Task BlankForm_IsTheTextWithBlanks(string path, string title)
    {
        var text = await GetParagraphs(path);

        Assert.Equal(title, text[0]);
        // Blank forms put runs of dots where the values would go.
        Assert.Contains(text, x => x.StartsWith("Đại diện: ....."));
    }

    [Theory]
    [InlineData("contract/word")]
    [InlineData("liquidation-contract/word")]
    [InlineData("contract/blank")]
    [InlineData("liquidation-contract/blank")]
    public async Task ExportsAtTheSameTime_AllSucceed(string path)
    {
        // All sixteen requests are started before any is awaited, so they overlap on the server.
        var responses = await Task.WhenAll(Enumerable.Range(0, 16).Select(_ => Client.GetAsync(Url(path))));

        Assert.All(responses, x => Assert.True(x.IsSuccessStatusCode));
    }
}
