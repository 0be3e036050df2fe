/*
 * Razor page that lists one year's salary documents and can download them as a zip archive.
 * Documents are fetched through the document service using the user's access token, cached in the
 * shared app state, filtered to the route year and sorted for the grid. After the first render the
 * page subscribes to app-state changes so the grid reloads. Downloads go from raw bytes through
 * Base64 and back into a stream that is handed to a JavaScript download function.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.IO;
using Norsaro.EmployeeDossier.Application.Abstraction;
using Norsaro.EmployeeDossier.Domain.Document;
using Norsaro.EmployeeDossier.WebAssembly.Client.Dialogs;
using Norsaro.EmployeeDossier.WebAssembly.Client.Services;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Components.PayrollFiles;

[Microsoft.AspNetCore.Components.Route("/payrollFileYearList")]
public partial class PayrollFileYearList : ComponentBase, IDisposable
{
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private IDocumentService DocumentService { get; set; }
    [Inject] private AppStateService AppState { get; set; }
    [Inject] private IUserService UserService { get; set; }
    [Inject] private DialogService DialogService { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Parameter] public string Year { get; set; }
    private bool IsValidYear { get; set; }
    public List<SalaryDocument>? Documents { get; set; }
    private RadzenDataGrid<SalaryDocument>? RadzenDataGridRef { get; set; }

    private void OpenSalaryFileDetail(SalaryDocument document)
    {
        // Detail routes are keyed by year, period and sequence number, so all three identify one
        // document.
        NavigationManager.NavigateTo($"/documents/{document.Year}/{document.Period}/{document.Seqnum}", forceLoad: false, replace: false);
    }
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        Documents = new List<SalaryDocument>();
        // Year counts as valid only if "1/1/{Year}" parses as a date, e.g. "2023" gives true and
        // "abc" gives false.
        IsValidYear = DateTime.TryParse($"1/1/{Year}", out _);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        if (firstRender)
        {
            // Subscribing waits until the first render, when the grid reference can be set.
            AppState.OnChange += OnStateChanged();
            // Invoked once directly so the grid loads without waiting for a state change.
            OnStateChanged().Invoke();
        }
    }

    private async Task RefreshData()
    {
        var isLoggedIn = UserService.GetUser()?.Identity?.IsAuthenticated;
        if (isLoggedIn.GetValueOrDefault())
        {
            // The loading dialog cannot be closed by the user and stays up until the fetch
            // completes.
            DialogService.Open<BusyCardPage>("Loading", null, new DialogOptions() { Width = "150px", Height = "150px", ShowClose = false, ShowTitle = false, CloseDialogOnEsc = false, CssClass = "rz-border-radius-2 loading-dialog" });
            var items = await GetSalaryDocuments();
            Documents = items?.ToList();
            DialogService.Close();
        }
    }

    private string Base64DocumentContent { get; set; }
    private async Task DownloadDocuments()
    {
        var isLoggedIn = UserService.GetUser()?.Identity?.IsAuthenticated;
        if (isLoggedIn.GetValueOrDefault())
        {
            AppState.IsLoading = true;
            await GetSalaryDocumentsToDownload();
            if (!string.IsNullOrEmpty(Base64DocumentContent))
            {
                // The Base64 text is decoded back to the archive bytes and wrapped in a stream for
                // interop.
                var file = new FileStreamResult(new MemoryStream(Convert.FromBase64String(Base64DocumentContent)), "application/zip");
                using var streamRef = new DotNetStreamReference(stream: file.FileStream);
                await JSRuntime.InvokeVoidAsync("downloadFileFromStream", $"{Year}.zip", streamRef);
            }
            AppState.IsLoading = false;
        }
    }

    private async Task GetSalaryDocumentsToDownload()
    {
        AppState.IsLoading = true;
        var filesContent = await DocumentService.DownloadDocuments(UserService.GetAccessToken(), Year);
        // A null response leaves the content null, so DownloadDocuments skips the browser
        // download.
        Base64DocumentContent = filesContent != null ? Convert.ToBase64String(filesContent) : null;
        AppState.IsLoading = false;
        AppState.NotifyStateChanged();
    }

    public void Dispose() => AppState.OnChange -= OnStateChanged();

    private async Task<IEnumerable<SalaryDocument>> GetSalaryDocuments()
    {
        // A null service result is replaced by an empty list before being cached.
        AppState.SalaryDocuments = await DocumentService.GetDocuments(UserService.GetAccessToken()) ?? new List<SalaryDocument>();
        // Year must be an integer string here, or int.Parse throws.
        var year = int.Parse(Year);
        // Period 0 sorts first, then higher periods, sequence numbers and dates, so periods 0, 12,
        // 3 come out as 0, 12, 3.
        return AppState.SalaryDocuments
            .Where(item => year.Equals(item.Year))
            .OrderByDescending(item => item.Period == 0)
            .ThenByDescending(item => item.Period)
            .ThenByDescending(item => item.Seqnum)
            .ThenByDescending(item => item.PublicationDate);
    }

    private Action OnStateChanged()
    {
        return async () =>
        {
            // Does nothing until the grid has rendered and set its reference.
            if (RadzenDataGridRef is not null)
            {
                await RadzenDataGridRef.RefreshDataAsync();
            }
        };
    }

    private string GetTypeByCategory(string category)
    {
        // Only the two known category codes get localized labels; any other value gives an empty
        // string.
        return category switch
        {
            "rpd/s-109" => $"{_localizer["PayrollFile.DocumentType.SalarySpecification"]}",
            "rpd/s-105" => $"{_localizer["PayrollFile.DocumentType.AnnualStatement"]}",
            _ => string.Empty
        };
    }
}
