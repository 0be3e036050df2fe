// Stand-in for the Append.Blazor.Printing package, which the package registry does not serve: only
// the members this app calls. Print hands the document to printing.js (window.printing.print),
// which opens the browser's print dialog for it.
using Microsoft.JSInterop;

namespace Append.Blazor.Printing;

public interface IPrintingService
{
    Task Print(PrintOptions options);
}

/// <summary>
/// What to print: a URL, or the document's content as base64 when Base64 is set.
/// </summary>
public class PrintOptions(string? printable)
{
    public string? Printable { get; } = printable;
    public bool Base64 { get; set; }
}

public class PrintingService(IJSRuntime jsRuntime) : IPrintingService
{
    public async Task Print(PrintOptions options) =>
        await jsRuntime.InvokeVoidAsync("printing.print", options.Printable, options.Base64);
}
