/*
 * Renders the payroll document detail page for a year, period and sequence number, with the
 * employee-nl session loaded. It checks the title, the shown PDF, error messages, back navigation,
 * retry behaviour, and that print and download receive the same bytes. ShownPdf decodes the PDF
 * from the viewer's data URL, so later checks compare against exactly what was displayed.
 */
using System.Text;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Norsaro.EmployeeDossier.WebAssembly.Client.Pages;
using Xunit;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Tests;

public class PayrollFileDetailTests : AppTestContext
{
    private IRenderedComponent<FileDetail> RenderDocument(string year, string period, string seqnum) =>
        Render<FileDetail>(parameters => parameters.Add(p => p.Year, year).Add(p => p.Period, period).Add(p => p.Seqnum, seqnum));

    /// <summary>
    /// Waits for the viewer, requires a base64 PDF data URL and decodes everything after the
    /// prefix. Latin1 maps each byte to one char, so the result can be searched for text and
    /// compared byte for byte.
    /// </summary>
    private static string ShownPdf(IRenderedComponent<FileDetail> page)
    {
        var url = page.WaitForElement(".element-pdf-viewer").GetAttribute("src")!;
        Assert.StartsWith("data:application/pdf;base64,", url);
        return Encoding.Latin1.GetString(Convert.FromBase64String(url["data:application/pdf;base64,".Length..]));
    }

    [Fact]
    public async Task Detail_shows_the_documents_title_and_pdf_and_goes_back_to_its_year()
    {
        await SignIn("employee-nl");
        var page = RenderDocument("2025", "0", "1");

        var pdf = ShownPdf(page);
        Assert.StartsWith("%PDF-", pdf);
        // PDF literal strings sit in parentheses, so this finds the title text inside the raw
        // file.
        Assert.Contains("(Annual statement)", pdf);
        // Period 0 with seqnum 1 is the annual statement, which is titled without a period number.
        Assert.Equal("2025 Annual statement", page.Find("#card-title-payroll-file-period-detail").TextContent);

        page.Find(".button-back").Click();
        page.WaitForAssertion(() => Assert.Equal("http://localhost/documents/2025", Services.GetRequiredService<NavigationManager>().Uri));
    }

    [Fact]
    public async Task Detail_of_a_period_matches_year_period_and_seqnum()
    {
        await SignIn("employee-nl");
        var page = RenderDocument("2026", "3", "2");

        // Seqnum 2 picks the second document of period 3, whose file name carries the _2 suffix.
        Assert.Contains("(Salarisspecificatie_2026_03_2.pdf)", ShownPdf(page));
        Assert.Equal("2026 period 3", page.Find("#card-title-payroll-file-period-detail").TextContent);
    }

    [Theory]
    [InlineData("2026", "99", "1", "The document was not found.")]
    [InlineData("abc", "1", "1", "abc is not a valid year.")]
    public async Task Detail_explains_an_unknown_document_or_an_invalid_year(string year, string period, string seqnum, string message)
    {
        await SignIn("employee-nl");
        var page = RenderDocument(year, period, seqnum);

        page.WaitForAssertion(() => Assert.Equal(message, page.Find(".text-error-message").TextContent));
    }

    [Fact]
    public async Task Detail_stops_asking_for_content_that_is_unavailable()
    {
        // Requests under this path fail. Between the two one-second waits the failure count must
        // stay flat, so the page stops asking and never shows a viewer.
        FailingPath = "/api/documents/rpd";
        await SignIn("employee-nl");
        var page = RenderDocument("2025", "0", "1");

        page.WaitForAssertion(() => Assert.NotEqual(0, FailedRequests));
        await Task.Delay(1000);
        var requests = FailedRequests;
        await Task.Delay(1000);
        Assert.Equal(requests, FailedRequests);
        Assert.Empty(page.FindAll(".element-pdf-viewer"));
    }

    [Fact]
    public async Task Print_hands_the_shown_pdf_to_the_print_dialog()
    {
        await SignIn("employee-nl");
        var print = JSInterop.SetupVoid("printing.print", _ => true);
        var page = RenderDocument("2026", "4", "1");
        var pdf = ShownPdf(page);

        page.Find(".button-print").Click();

        page.WaitForAssertion(() => Assert.Single(print.Invocations));
        var invocation = print.Invocations.Single();
        // Print gets the same bytes as base64 text, compared after decoding.
        Assert.Equal(pdf, Encoding.Latin1.GetString(Convert.FromBase64String((string)invocation.Arguments[0]!)));
        Assert.Equal(true, invocation.Arguments[1]);
    }

    [Fact]
    public async Task Download_hands_the_shown_pdf_to_the_browser_under_its_file_name()
    {
        await SignIn("employee-nl");
        var download = JSInterop.SetupVoid("downloadFileFromStream", _ => true);
        var page = RenderDocument("2026", "4", "1");
        var pdf = ShownPdf(page);

        page.Find(".button-download").Click();

        page.WaitForAssertion(() => Assert.Single(download.Invocations));
        var invocation = download.Invocations.Single();
        // The first document of a period gets no sequence suffix: 2026, period 4, seqnum 1 gives
        // _2026_04.
        Assert.Equal("Salarisspecificatie_2026_04.pdf", invocation.Arguments[0]);
        using var content = new StreamReader(((DotNetStreamReference)invocation.Arguments[1]!).Stream, Encoding.Latin1);
        Assert.Equal(pdf, content.ReadToEnd());
        // Completes the pending interop call so the page's download can finish.
        download.SetVoidResult();
    }
}
