/*
 * Redirects the root page straight to the documents route for the current UTC year.
 */
using System;
using Microsoft.AspNetCore.Components;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Pages;

public partial class Home : ComponentBase
{
    [Inject]
    NavigationManager _navigationManager { get; set; } = default!;

    protected override void OnInitialized()
    {
        base.OnInitialized();

        try
        {
            // For example, in UTC year 2030 this goes to /documents/2030 by client-side routing,
            // with no reload, and adds a history entry.
            _navigationManager.NavigateTo($"/documents/{DateTime.UtcNow.Year}", replace: false, forceLoad: false);
        }
        catch (Exception ex)
        {
            // fail silently
        }
    }
}
