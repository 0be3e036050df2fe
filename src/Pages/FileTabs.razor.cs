/*
 * Shows the tab view of files for a year, using the current local year when Year is null or empty.
 * After the first render, it subscribes to the shared AppStateService change event so that any
 * state change triggers a redraw through InvokeAsync, and Dispose removes the handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;
using Norsaro.EmployeeDossier.Application.Abstraction;
using Norsaro.EmployeeDossier.WebAssembly.Client.Classes;
using Norsaro.EmployeeDossier.WebAssembly.Client.Services;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Pages;

public partial class FileTabs : ComponentBase, IDisposable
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

    #endregion

    protected override void OnInitialized()
    {
        // OnInitialized runs once per instance, so a later parameter change to an empty Year is
        // not defaulted again.
        if(string.IsNullOrEmpty(Year))
        {
            Year = DateTime.Now.Year.ToString();
        }
    }

    #region After First

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        
        // Provides an update any time there is a state change
        if (firstRender)
        {
            // Only the first render subscribes, so repeated renders never stack duplicate
            // handlers.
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
