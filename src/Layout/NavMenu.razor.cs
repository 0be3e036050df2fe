/*
 * Renders the sidebar navigation as a Radzen panel menu. Everyone sees a Home item. Authorized
 * users also see a Year item whose children link to documents/{year}, one for each distinct
 * document year, newest first. The salary document list is kept in the shared AppState, so the
 * menu fetches it only while it is still null; other components can then reuse it. Both
 * initialization and later renders try to load it, so the menu still fills when sign-in finishes
 * after initialization. The menu re-renders whenever AppState raises OnChange, and its item clicks
 * raise that event in turn.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Radzen;
using Radzen.Blazor;
using Serilog;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Layout;

public class NavMenu : ComponentBase, IDisposable
{
    [Inject]
    private NavigationManager _navigationManager { get; set; } = null!;

    [Inject]
    private IStringLocalizer _localizer { get; set; } = null!;

    [Inject]
    private Services.AppStateService AppState { get; set; } = null!;

    [Inject]
    private Application.Abstraction.IDocumentService DocumentService { get; set; } = null!;

    [Inject]
    private Services.CommonJsExecutor CommonJsExecutor { get; set; } = null!;

    [Inject]
    private Application.Abstraction.IUserService UserService { get; set; } = null!;

    [Parameter]
    public bool IsSmallResolution { get; set; }

    /// <summary>
    /// Called with false to collapse the sidebar after a click on a narrow viewport. When it is
    /// null, nothing is collapsed.
    /// </summary>
    [Parameter]
    public Action<bool>? SidebarExpanded { get; set; }

    /// <summary>
    /// Holds the distinct document years in descending order as a deferred LINQ query over the list
    /// captured in SetupYears, so each Any, Count or foreach runs it again. It stays null until
    /// SetupYears runs, which keeps the Year item hidden.
    /// </summary>
    private IEnumerable<int> Years { get; set; }

    /// <summary>
    /// Cached so that OnStateChanged always hands out one delegate instance. Subscribing and
    /// unsubscribing must use the same instance, or the -= in Dispose would remove nothing.
    /// </summary>
    private Action? _stateChangedHandler;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals tied to each call's place in the source, and the
        // renderer uses them to diff frames. Inside the year loop every item reuses 25 to 30,
        // which is the correct pattern for loops.
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
        builder.AddComponentParameter(2, "class", "rz-m-0 rz-p-0");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<RadzenPanelMenu>(4);
            stackBuilder.AddComponentParameter(5, "class", "sidebar-panel-menu");
            stackBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(menuBuilder =>
            {
                menuBuilder.OpenComponent<RadzenPanelMenuItem>(7);
                menuBuilder.AddComponentParameter(8, "id", "sidebar-panel-menu-item-home");
                menuBuilder.AddComponentParameter(9, "class", "sidebar-panel-menu-item-1");
                menuBuilder.AddComponentParameter(10, "Text", (string)_localizer["General.Home"]);
                // An empty Path points at the app's base URI.
                menuBuilder.AddComponentParameter(11, "Path", "");
                menuBuilder.AddComponentParameter(12, "Icon", "home");
                menuBuilder.AddComponentParameter(13, "Click", EventCallback.Factory.Create<MenuItemEventArgs>(this, MenuItemClicked));
                menuBuilder.CloseComponent();

                menuBuilder.OpenComponent<CascadingAuthenticationState>(15);
                menuBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(authStateBuilder =>
                {
                    authStateBuilder.OpenComponent<AuthorizeView>(17);
                    authStateBuilder.AddAttribute(18, "Authorized", (RenderFragment<AuthenticationState>)(context => yearsBuilder =>
                    {
                        // Runs only inside AuthorizeView's Authorized fragment, and only once
                        // Years holds at least one year. A signed-in user with no documents
                        // therefore sees no Year item.
                        if (Years != null && Years.Any())
                        {
                            yearsBuilder.OpenComponent<RadzenPanelMenuItem>(19);
                            yearsBuilder.AddComponentParameter(20, "id", "sidebar-panel-menu-item-year");
                            yearsBuilder.AddComponentParameter(21, "class", "sidebar-panel-menu-item sidebar-panel-menu-item-1");
                            yearsBuilder.AddComponentParameter(22, "Icon", "calendar_month");
                            yearsBuilder.AddComponentParameter(23, "Text", (string)_localizer["General.Year"]);
                            yearsBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(yearItemsBuilder =>
                            {
                                foreach (var year in Years)
                                {
                                    yearItemsBuilder.OpenComponent<RadzenPanelMenuItem>(25);
                                    yearItemsBuilder.AddComponentParameter(26, "class", "sidebar-panel-menu-item sidebar-panel-menu-item-year-item sidebar-panel-menu-item-2");
                                    // With Prefix matching, a year item also counts as active on
                                    // longer routes that start with its path.
                                    yearItemsBuilder.AddComponentParameter(27, "Match", NavLinkMatch.Prefix);
                                    yearItemsBuilder.AddComponentParameter(28, "Text", $"{year}");
                                    yearItemsBuilder.AddComponentParameter(29, "Path", $"documents/{year}");
                                    yearItemsBuilder.AddComponentParameter(30, "Click", EventCallback.Factory.Create<MenuItemEventArgs>(this, MenuItemClicked));
                                    yearItemsBuilder.CloseComponent();
                                }
                            }));
                            yearsBuilder.CloseComponent();
                        }
                    }));
                    authStateBuilder.CloseComponent();
                }));
                menuBuilder.CloseComponent();
            }));
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // Initialization can run before sign-in completes. In that case LoadDocuments does
        // nothing, and the later renders in OnAfterRenderAsync retry.
        await LoadDocuments();
    }

    private async Task LoadDocuments()
    {
        // A null user or identity gives null, which the is true check treats as signed out.
        var isLoggedIn = UserService.GetUser()?.Identity?.IsAuthenticated;
        if (isLoggedIn is true)
        {
            // Fetches only when no component has stored documents yet. A null reply is stored as
            // an empty list, so later renders find non-null documents and stop fetching.
            AppState.SalaryDocuments ??= await DocumentService.GetDocuments(UserService.GetAccessToken()) ?? new List<Domain.Document.SalaryDocument>();
            SetupYears();
        }
    }

    /// <summary>
    /// On the first render this subscribes to state changes. On later renders it loads the
    /// documents that no component has loaded yet, once the user is signed in, or builds the years
    /// if documents arrived in shared state after initialization.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender)
        {
            AppState.OnChange += OnStateChanged();
        }
        else
        {
            // Sign-in completes after this menu was initialized.
            if (AppState.SalaryDocuments == null)
            {
                await LoadDocuments();
            }

            // Rebuilds Years when documents arrived after initialization but Years is still empty.
            // SetupYears triggers another render, and that pass finds Years filled and stops. An
            // empty document list never enters this branch, so it cannot loop.
            if (AppState.SalaryDocuments != null && AppState.SalaryDocuments.Count > 0)
            {
                if (Years == null || Years.Count() == 0)
                {
                    SetupYears();
                }
            }
        }
    }

    public void Dispose()
    {
        AppState.OnChange -= OnStateChanged();
    }

    private void SetupYears()
    {
        // For example, documents with Year values 3, 1, 3 give Years 3, 1. A null document list
        // leaves Years null.
        Years = AppState.SalaryDocuments?.Select(item => item.Year).Distinct().OrderByDescending(y => y);
        // Invokes the cached handler, which queues a re-render so the new Years appear.
        OnStateChanged()();
    }

    private async Task MenuItemClicked()
    {
        // Reads the viewport size through JavaScript. A width of exactly 768 still counts as small
        // and collapses the sidebar.
        var dimensions = await CommonJsExecutor.GetDimensions();
        if (dimensions.Width <= 768)
        {
            SidebarExpanded?.Invoke(false);
        }

        // Raises OnChange so this menu and every other subscriber re-render after the click.
        AppState.NotifyStateChanged();
    }

    private Action OnStateChanged()
    {
        // InvokeAsync runs StateHasChanged on the renderer's synchronization context, because
        // OnChange can be raised from outside this component's render cycle.
        return _stateChangedHandler ??= async () =>
        {
            await InvokeAsync(StateHasChanged);
        };
    }
}
