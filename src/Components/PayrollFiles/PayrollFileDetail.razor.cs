/*
 * Shows one salary document for the signed-in user, chosen by the Year, Period and Seqnum
 * parameters, and lets the user download it. On initialization the document is looked up in the
 * list cached on AppState. Only when it is not there is the full list fetched from DocumentService
 * and the cache replaced. After rendering, the PDF content is fetched once and kept as base64, and
 * a state notification re-renders the page. Download turns the base64 back into bytes and hands
 * them to JavaScript.
 */
using Append.Blazor.Printing;
using BlazorBootstrap;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Norsaro.EmployeeDossier.Application.Abstraction;
using Norsaro.EmployeeDossier.Domain.Document;
using Norsaro.EmployeeDossier.WebAssembly.Client.Dialogs;
using Norsaro.EmployeeDossier.WebAssembly.Client.Services;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Components.PayrollFiles;

[Route("/payrollFileDetail")]
public partial class PayrollFileDetail : ComponentBase, IDisposable
{
    [Inject] private IPrintingService _printingService { get; set; } = null!;
    [Inject] private IStringLocalizer _localizer { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IDocumentService DocumentService { get; set; } = null!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private AppStateService AppState { get; set; } = null!;
    [Inject] private IUserService UserService { get; set; } = null!;
    [Inject] private Radzen.DialogService DialogService { get; set; } = null!;

    [Parameter]
    public string? Year { get; set; }
    [Parameter]
    public string? Period { get; set; }
    [Parameter]
    public string? Seqnum { get; set; }

    public SalaryDocument? Document { get; set; }
    private PdfViewer PdfViewer { get; set; } = null!;
    public string? TitleText { get; set; }

    /// <summary>
    /// Null means the content has not been fetched yet. An empty string means it was fetched but
    /// the service returned no bytes. OnAfterRenderAsync and DownloadContent both rely on this
    /// difference.
    /// </summary>
    private string? Base64DocumentContent { get; set; }
    private bool DocumentExists { get; set; }
    private bool IsLoading { get; set; }
    private string? ErrorMessage { get; set; }


    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // When there is no authenticated user, no lookup runs, so Document and TitleText stay
        // null.
        if(UserService.GetUser()?.Identity.IsAuthenticated ?? false)
        {
            Document = await GetSalaryDocument();
            TitleText = GetTitleText();

            // OnStateChanged() builds the handler, and the trailing () runs it at once to queue a
            // re-render through InvokeAsync.
            if(Document != null)
                OnStateChanged()();
        }
    }

    private string? GetTitleText()
    {
        string? titleText = null;

        if(Document != null)
        {
            // Documents of category "rpd/s-105" get the year followed by the annual-statement
            // text. Every other category gets the year, the lowercased period word and the period
            // number.
            if(Document.Category.Equals("rpd/s-105"))
                titleText = $"{Document.Year} {_localizer["PayrollFile.DocumentType.AnnualStatement"]}";
            else
                titleText = $"{Document.Year} {_localizer["General.Period"].Value.ToLower()} {Document.Period}";
        }

        return titleText;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // Subscribes only on the first render, so AppState change notifications re-render this
        // page.
        if(firstRender)
            AppState.OnChange += OnStateChanged();

        if(Document != null && Base64DocumentContent is null)
        {
            DialogService.Open<BusyCardPage>("Loading", null, new Radzen.DialogOptions
            {
                Width = "150px",
                Height = "150px",
                ShowClose = false,
                ShowTitle = false,
                CloseDialogOnEsc = false,
                CssClass = "rz-border-radius-2 loading-dialog"
            });
#pragma warning disable CS8604 // Possible null reference argument.
            // Runs after every render, not just the first, and fetches only while the content has
            // not been fetched, so it is fetched once. The following NotifyStateChanged re-renders
            // the page with the PDF.
            byte[] buffer = await DocumentService.GetDocumentContent(UserService.GetAccessToken(), Document.CategoryNs, Document.CategoryType, Document.Id);
#pragma warning restore CS8604 // Possible null reference argument.
            // A null buffer leaves the content empty, and the page shows no PDF.
            Base64DocumentContent = buffer is not null ? Convert.ToBase64String(buffer) : string.Empty;
            DialogService.Close();
            AppState.NotifyStateChanged();
        }
    }

    public void Dispose()
    {
        AppState.OnChange -= OnStateChanged();
    }

    private async Task<SalaryDocument?> GetSalaryDocument()
    {
        SalaryDocument? document = null;

        try
        {
            // A year that does not parse stops the lookup before the cache is read. The finally
            // block still runs DialogService.Close, even though no dialog was opened.
            if(!int.TryParse(Year, out int year))
            {
                ErrorMessage = _localizer["PayrollFile.InvalidYear", Year!];
                return null;
            }

            // If Period or Seqnum does not parse, document stays null and the not-found message is
            // set below.
            if(int.TryParse(Period, out int period) && int.TryParse(Seqnum, out int seqNum))
            {
                document = GetDocument(AppState.SalaryDocuments!, year, period, seqNum);

                if(document is null)
                {
                    DialogService.Open<BusyCardPage>("Loading", null, new Radzen.DialogOptions
                    {
                        Width = "150px",
                        Height = "150px",
                        ShowClose = false,
                        ShowTitle = false,
                        CloseDialogOnEsc = false,
                        CssClass = "rz-border-radius-2 loading-dialog"
                    });
                    // A null result from the service is replaced by an empty list, so the second
                    // search and later lookups see a list rather than null.
                    AppState.SalaryDocuments = await DocumentService.GetDocuments(UserService.GetAccessToken()) ?? new List<SalaryDocument>();
                    document = GetDocument(AppState.SalaryDocuments, year, period, seqNum);
                }
            }

            DocumentExists = document is not null;

            if(!DocumentExists)
                ErrorMessage = _localizer["PayrollFileDetail.Payslip.NotFound"];
        }
        finally
        {
            DialogService.Close();
        }

        return document;
    }

    private SalaryDocument? GetDocument(List<SalaryDocument> documents, int year, int period, int seqNum)
    {
        if(documents is null) 
            return null;

        // All three numbers must match, and with duplicates the first in list order wins. For
        // example, year 2023, period 5 and seqNum 1 match only an item with Year 2023, Period 5
        // and Seqnum 1.
        return documents.FirstOrDefault(item => year == item.Year && (item.Period == period && item.Seqnum == seqNum));
    }

    private async Task DownloadContent()
    {
        if(Document is null || string.IsNullOrEmpty(Base64DocumentContent))
            return;

        // Decodes the stored base64 back into the fetched bytes. The stream reference lets the
        // JavaScript function read them and save them under the document's file name.
        MemoryStream stream = new(Convert.FromBase64String(Base64DocumentContent));
        using DotNetStreamReference streamRef = new(stream);
        await JSRuntime.InvokeVoidAsync("downloadFileFromStream", Document.FileName, streamRef);
    }

    private void ButtonBackClick()
    {
        try
        {
            // Document! throws when no document was loaded. The empty catch swallows that and any
            // navigation error, so the click then does nothing.
            NavigationManager.NavigateTo($"/documents/{Document!.Year}");
        }
        catch(Exception) { }
    }

    /// <summary>
    /// Each call returns a new delegate that runs StateHasChanged through InvokeAsync on the
    /// component's renderer context.
    /// </summary>
    private Action OnStateChanged() => async () =>
    {
        await InvokeAsync(StateHasChanged);
    };
}
