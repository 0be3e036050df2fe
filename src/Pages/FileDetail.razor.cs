/*
 * Shows the detail page for one file, identified by year, period and sequence number parameters.
 * Initialization puts in the current year when none is given and rejects a missing period or
 * sequence number. After the first render, the component subscribes to the shared AppStateService
 * change event so that it redraws when state changes, and it unsubscribes when disposed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;
using Norsaro.EmployeeDossier.Application.Abstraction;
using Norsaro.EmployeeDossier.WebAssembly.Client.Classes;
using Norsaro.EmployeeDossier.WebAssembly.Client.Services;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Pages;

public partial class FileDetail : ComponentBase, IDisposable
{
    private int selectedIndex;

    #region Dependency Injection

    [Inject]
    ISearchHandler SearchHandler { get; set; } = default!;

    [Inject]
    AppStateService AppState { get; set; } = default!;

    #endregion

    #region Parameters

    [Parameter]
    public string? Year { get; set; }

    [Parameter]
    public string? Period { get; set; }

    [Parameter]
    public string? Seqnum { get; set; }

    #endregion

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // The year falls back to the local clock, so a null or empty Year becomes, for example,
        // "2030" when the machine's date is in 2030.
        if(string.IsNullOrEmpty(Year))
        {
            Year = DateTime.Now.Year.ToString();
        }

        // IsNullOrEmpty treats an empty string like null, so both throw ArgumentNullException and
        // stop initialization.
        if (string.IsNullOrEmpty(Period))
        {
            throw new ArgumentNullException(nameof(Period));
        }

        if (string.IsNullOrEmpty(Seqnum))
        {
            throw new ArgumentNullException(nameof(Seqnum));
        }
    }

    #region After First

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        
        // Provides an update any time there is a state change
        if (firstRender)
        {
            // Subscribing only on the first render adds one handler per component instance, and
            // InvokeAsync runs the redraw on the renderer's context even if OnChange is raised
            // elsewhere.
            AppState.OnChange += OnStateChanged();
        }
    }

    // Cleans up the event subscription
    public void Dispose() => AppState.OnChange -= OnStateChanged();

    // Provides the component's StateHasChanged method to the OnChange event
    private Action OnStateChanged() => 
        async () => { await InvokeAsync(StateHasChanged); };

    #endregion
}
