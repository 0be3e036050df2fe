/*
 * Gives the authentication page its injected JS interop helpers, cookie and session-storage access
 * and navigation, plus a public Action parameter; no methods are defined in this part of the
 * class.
 */
using Blazor.SessionStorage.WebAssembly;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;
using Norsaro.EmployeeDossier.WebAssembly.Client.Services;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Pages;

public partial class Authentication : ComponentBase
{

    [Inject]
    CommonJsExecutor CommonJsExecutor { get; set; } = default!;

    [Inject]
    CookieStorageAccessor CookieStorageAccessor { get; set; } = default!;

    [Inject]
    IJSRuntime JSRuntime { get; set; } = default!;

    [Inject]
    ISessionStorageService SessionStorageService { get; set; } = default!;

    [Inject]
    NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// Marked non-null with default!, but it holds null until the framework assigns parameters.
    /// </summary>
    [Parameter] 
    public string Action { get; set; } = default!;
}
