/*
 * Renders the year tab view of payroll documents and checks the grid rows and their order, the
 * messages for a bad or empty year, the zip download of the whole year, and navigation from a row
 * to its detail page. Rows reduces each grid row to text so whole lists can be compared in one
 * assertion.
 */
using System.IO.Compression;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Norsaro.EmployeeDossier.WebAssembly.Client.Pages;
using Xunit;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Tests;

public class PayrollFileYearListTests : AppTestContext
{
    private IRenderedComponent<FileTabs> RenderYear(string year) =>
        Render<FileTabs>(parameters => parameters.Add(p => p.Year, year));

    /// <summary>
    /// Joins each row's text cells as "period|type|date". An empty first field means the row has no
    /// period text, as for the annual statement.
    /// </summary>
    private static string[] Rows(IRenderedComponent<FileTabs> page) =>
        page.FindAll("#payroll-file-grid tbody tr")
            .Select(row => string.Join("|", row.QuerySelectorAll("[class*=table-cell-text]").Select(cell => cell.TextContent.Trim())))
            .ToArray();

    [Fact]
    public async Task Year_list_shows_the_years_documents_in_order()
    {
        await SignIn("employee-nl");
        var page = RenderYear("2026");

        // Sorted newest first by date, not by period: the two period 3 documents appear as 08-04
        // before 25-03.
        page.WaitForAssertion(() => Assert.Equal(
        [
            "Period 12|Salary specification|10-12-2026",
            "Period 4|Salary specification|24-04-2026",
            "Period 3|Salary specification|08-04-2026",
            "Period 3|Salary specification|25-03-2026",
            "Period 1|Salary specification|26-01-2026"
        ], Rows(page)));
    }

    [Fact]
    public async Task Annual_statement_comes_first_without_a_period()
    {
        await SignIn("employee-nl");
        var page = RenderYear("2025");

        // The 2025 annual statement is dated January 2026, yet it is listed first, above period
        // 12.
        page.WaitForAssertion(() => Assert.Equal(
        [
            "|Annual statement|30-01-2026",
            "Period 12|Salary specification|22-12-2025",
            "Period 11|Salary specification|24-11-2025"
        ], Rows(page)));
    }

    [Theory]
    [InlineData("abc", "abc is not a valid year.")]
    [InlineData("2020", "There are no documents for this year.")]
    public async Task Year_list_explains_an_invalid_year_or_a_year_without_documents(string year, string message)
    {
        await SignIn("employee-nl");
        var page = RenderYear(year);

        page.WaitForAssertion(() => Assert.Contains(message, page.Markup));
    }

    [Fact]
    public async Task Download_hands_the_years_zip_to_the_browser()
    {
        await SignIn("employee-nl");
        var download = JSInterop.SetupVoid("downloadFileFromStream", _ => true);
        var page = RenderYear("2026");
        // Waiting for all five rows ensures the download starts from a loaded list.
        page.WaitForAssertion(() => Assert.Equal(5, Rows(page).Length));

        page.Find("#card-button-download-all").Click();

        page.WaitForAssertion(() => Assert.Single(download.Invocations));
        var invocation = download.Invocations.Single();
        Assert.Equal("2026.zip", invocation.Arguments[0]);
        using var zip = new ZipArchive(((DotNetStreamReference)invocation.Arguments[1]!).Stream);
        // Entries are sorted ordinally before comparing, so the zip's own order does not matter.
        // There is one file per row, and _2 tells the two period 3 documents apart.
        Assert.Equal(
            ["Salarisspecificatie_2026_01.pdf", "Salarisspecificatie_2026_03.pdf", "Salarisspecificatie_2026_03_2.pdf", "Salarisspecificatie_2026_04.pdf", "Salarisspecificatie_2026_12.pdf"],
            zip.Entries.Select(entry => entry.Name).Order(StringComparer.Ordinal));
        download.SetVoidResult();
    }

    [Fact]
    public async Task A_row_opens_its_document()
    {
        await SignIn("employee-nl");
        var page = RenderYear("2026");
        page.WaitForAssertion(() => Assert.Equal(5, Rows(page).Length));

        // Index 2 is the period 3 document dated 08-04-2026, which is seqnum 2 and so opens
        // /2026/3/2.
        page.FindAll(".table-cell-text-document-type")[2].Click();

        page.WaitForAssertion(() => Assert.Equal("http://localhost/documents/2026/3/2", Services.GetRequiredService<NavigationManager>().Uri));
    }
}
